/*
 * Holds the cancellation handles of a regeneration run. SetCancelled marks the run cancelled,
 * cancels the token source and any pending web client operation while swallowing their exceptions,
 * then raises EvCancelled.
 */
using System;
using System.Net;
using System.Threading;

namespace BrideDor.ViewModels.WordCloud.SettingsWordCloud
{
	public class RegenState
	{
		public bool IsCancelled { get; set; }
		public bool CanCancel { get; set; }

		public CancellationTokenSource Cts { get; set; }

		public WebClient Client { get; set; }

		public string FileName { get; set; }

		public event EventHandler EvCancelled = (a, b) => { };

		internal void SetCancelled()
		{
			IsCancelled = true;
			try
			{
				Cts?.Cancel();
			}
			catch
			{
			}

			try
			{
				Client?.CancelAsync();
			}
			catch
			{
			}

			EvCancelled.Invoke(this, null);
		}
	}
}
