using System;
using System.Threading.Tasks;
using MelmeFen;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.SmartTemplate;

namespace BrideDor.Rephrase
{
	public class RequestRephraseEventArgs
	{
		/// <summary>
		/// This is set if we are applying a Smart Template after rephrasing is complete.
		/// </summary>
		public SmartTemplateOptions SmartTemplateOptions { get; init; }

		public TaskCompletionSource<object> TaskCompletionSource { get; } = new TaskCompletionSource<object>();
	}

	public class RequestRephraseException : Exception
	{
		public RequestRephraseException(string title, string message) : base(message)
		{
			Title = title;
		}

		public string Title { get; }
	}
}
