/*
 * Adapts a progress form and its view model to IProgress. Status and percentage go to the view
 * model, while showing and hiding the form are posted to Word's main thread through TaskRunner.
 * AskQuestion blocks its caller until the view model's answer callback fires.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using BrideDor.Views.ProgressControls;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.Utils;

namespace BrideDor.ViewModels.AACommon
{
    public class Progress : IProgress
    {
        private readonly AnalysisProgressForm _form;
        private readonly ProgressViewModel _vm;

        public Progress(AnalysisProgressForm form, ProgressViewModel vm)
        {
            _form = form;
            _vm = vm;
        }

        public void UpdateStatus(string status, int step, double percentage)
        {
            // A null or empty status leaves the previous text in place, while the step and
            // percentage still update.
            if (!string.IsNullOrEmpty(status))
                _vm.Status = status;
            _vm.UpdateProgress(step, percentage);
        }

        /// <summary>
        /// Runs the action synchronously on the caller's thread; the cancellation source is not
        /// consulted.
        /// </summary>
        public void Execute(Action action, CancellationTokenSource cts)
        {
            action.Invoke();
        }

        public void Show()
        {
            TaskRunner.Instance.RunInWordMainThreadAsync(() => _form.ShowDialog());
        }

        public void Hide()
        {
            TaskRunner.Instance.RunInWordMainThreadAsync(() => _form.Hide());
        }

        public void SetTitle(string title)
        {
            _form.Text = title;
        }
        
        public DialogResult AskQuestion(string question)
        {
            using (var complete = new ManualResetEvent(false))
            {
                DialogResult result = DialogResult.None;

                TaskRunner.Instance.RunInWordMainThreadAsync(() =>
                    _vm.AskQuestion(question, answer =>
                    {
                        result = answer;
                        complete.Set();
                    })
                );
                // Waits with no timeout until the answer callback signals, then returns the answer
                // captured in the closure.
                complete.WaitOne();
                return result;
            }
        }
    }
}
