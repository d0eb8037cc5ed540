using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideDor.Utils
{
	/// <summary>
	/// Helper function to execute an Async function while controlling its cancellation.
	/// The Async function can be re-started and it will automatically cancel itself.
	/// </summary>
	public class SelfCancelRestartOperation<T> : IDisposable
	{
		private readonly Func<T, CancellationToken, Task> _function;
		private CancellationTokenSource _cts;

		private bool _disposed;

		private readonly object _lock = new object();

		public SelfCancelRestartOperation( Func<T, CancellationToken, Task> function )
		{
			_function = function ?? throw new ArgumentNullException( nameof(function) );
		}

		public async void Start(T obj = default)
		{
			if( _disposed )
				return;

			CancellationTokenSource newCts;

			lock( _lock )
			{
				if( _disposed )
					return;

				CancellationTokenSource oldCts = _cts;
				if( oldCts != null )
				{
					try
					{
						oldCts.Cancel();
					}
					catch
					{
						// ignored
					}
				}

				newCts = new CancellationTokenSource();
				_cts = newCts;
			}

			try
			{
                await _function.Invoke( obj, newCts.Token )
                    .ConfigureAwait(false);
			}
			catch( OperationCanceledException )
			{
				// The token was canceled
			}
			catch(Exception )
			{
				// ignored
			}
			finally
			{
				lock( _lock )
				{
					// just clean-up, but only if the cts matches our instance (otherwise a newer operation is running)
					if( ReferenceEquals( _cts, newCts ) )
					{
						_cts = null;
					}
				}
			}
		}

		public void Dispose()
		{
			if( _disposed )
				return;

			// we need to stop any pending operations
			lock( _lock )
			{
				if( _disposed )
					return;

				_disposed = true;

				var cts = _cts;
				_cts = null;

				if( cts != null )
				{
					try
					{
						cts.Cancel();
					}
					catch
					{
					}

					cts.Dispose();
				}
			}
		}
	}
}
