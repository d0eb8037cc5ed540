/*
 * Runs an async function while showing a modal WinRelay window bound to a one-step
 * ProgressViewModel. Execute stores the function and opens the window. Once the window has
 * rendered, the function is awaited there, any exception is captured, and the window closes, which
 * ends ShowDialog. Execute then returns either a completed task or one faulted with the captured
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideDor.Views.Dialogs.ProgressDialogs;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;

namespace BrideDor.ViewModels.AACommon
{
    /// <summary>
    /// A visual progress for long tasks
    /// </summary>
    public class SpinnerProgress : IProgress
    {
        private readonly Action<bool> _updateProperty;
        private readonly WinRelay _form;
        private readonly ProgressViewModel _vm;
        private Func<Task> _function;
        private Exception _error;

        public SpinnerProgress(IntPtr owner, Action<bool> updateProperty)
        {
            _updateProperty = updateProperty;
            _form = new WinRelay
            {
                OwnerHandle = owner
            };

            // Starting the work from ContentRendered means the window is already on screen when
            // the function runs.
            _form.ContentRendered += async (_, __) =>
            {
                try
                {
                    await _function();
                }
                catch (Exception ex)
                {
                    _error = ex;
                }
                finally
                {
                    _form.Close();
                }
            };

            // With one step, ProgressPercentage is PercentageDone times 100; Execute supplies the
            // cancellation source later.
            _vm = new ProgressViewModel(1, null);
            _form.DataContext = _vm;
        }

        public void UpdateStatus(string status, int step, double percentage)
        {
            if (!string.IsNullOrEmpty(status))
            {
                _vm.Status = status;
            }

            _vm.UpdateProgress(step, percentage);
        }

        public Task Execute(Func<Task> function, CancellationTokenSource cts)
        {
            _function = function;
            _vm.CancellationToken = cts;
            _error = null;
            _form.ShowDialog();
            return _error != null ? Task.FromException(_error) : TaskEx.CompletedTask;
        }
    }
}
