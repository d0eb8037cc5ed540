/*
 * Implements IProgress with no visible UI. Status updates, Show and Hide do nothing, Execute just
 * runs the function, and every question is answered OK.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelmeFen.ViewModels.Interfaces;

namespace BrideDor.ViewModels.AACommon
{
    /// <summary>
    /// Dummy interface for running processes that do not accept Progress objects
    /// </summary>
    public class DummyProgress : IProgress
    {
        public void UpdateStatus(string status, int step, double percentage)
        {
        }

        public Task Execute(Func<Task> function, CancellationTokenSource cts)
        {
            // The cancellation source is ignored; the caller gets the function's own task.
            return function();
        }

        public void Show()
        {
        }

        public DialogResult AskQuestion(string s)
        {
            return DialogResult.OK;
        }

        public void Hide()
        {
        }
    }
}
