using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace PRITENOTextObjectModel
{
    /// <summary>
    /// Runs work on the thread that owns the editor's text objects.
    /// </summary>
    public interface ITaskRunner
    {
        Dispatcher Dispatcher { get; }

        void BeginInvoke(Action action);

        Task InvokeAsync(Action action, CancellationToken cancellationToken = default);

        Task<T> InvokeAsync<T>(Func<T> func, CancellationToken cancellationToken = default);

        void VerifyAccess();
    }
}
