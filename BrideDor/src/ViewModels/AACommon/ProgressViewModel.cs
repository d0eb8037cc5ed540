/*
 * Bindable state for a progress dialog: a step counter, each step's share of 100, a fraction
 * within the current step, status and question text, and an optional cancellation source.
 * UpdateProgress sets the numbers and builds the processing text, which shows animated dots until
 * a fraction is reported and a percentage after that. AskQuestion puts the view into question mode
 * and stores a callback that Yes and No invoke; the next UpdateProgress switches question mode
 * off.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.AACommon
{
    public class ProgressViewModel : ViewModelBase
    {
        private CancellationTokenSource _cancellationToken;
        private Action<DialogResult> _onAnswer;

        public ProgressViewModel(int numSteps, CancellationTokenSource cancellationToken)
        {
            _cancellationToken = cancellationToken;
            // Each step's share of 100, e.g. 4 steps gives 25.
            StepSize = 100.0 / numSteps;
        }

        private double _stepSize;

        public double StepSize
        {
            get => _stepSize;
            set
            {
                if (_stepSize == value) return;
                _stepSize = value;
                RaisePropertyChanged(nameof(ProgressPercentage));
                RaisePropertyChanged();
            }
        }

        private double _percentageDone;

        /// <summary>
        /// ProgressPercentage multiplies this by StepSize, so it acts as a 0–1 fraction of the
        /// current step.
        /// </summary>
        public double PercentageDone
        {
            get => _percentageDone;
            set
            {
                if (_percentageDone == value) return;
                _percentageDone = value;
                RaisePropertyChanged(nameof(ProgressPercentage));
                RaisePropertyChanged();
            }
        }

        private int _step;

        public int Step
        {
            get => _step;
            set
            {
                if (_step == value) return;
                _step = value;
                RaisePropertyChanged(nameof(ProgressPercentage));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Example: 4 steps, Step 2, PercentageDone 0.5 gives 2*25 + 25*0.5 = 62.5, truncated to
        /// 62.
        /// </summary>
        public int ProgressPercentage => (int) (Step * StepSize + StepSize * PercentageDone);

        private string _status;

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal)) return;
                _status = value;
                RaisePropertyChanged();
            }
        }

        private string _question;

        public string Question
        {
            get => _question;
            set
            {
                if (string.Equals(_question, value, StringComparison.Ordinal)) return;
                _question = value;
                RaisePropertyChanged();
            }
        }

        private bool _isQuestion;

        public bool IsQuestion
        {
            get => _isQuestion;
            set
            {
                if (_isQuestion == value) return;
                _isQuestion = value;
                RaisePropertyChanged();
            }
        }

        private string _processingText;

        public string ProcessingText
        {
            get => _processingText;
            set
            {
                if (string.Equals(_processingText, value, StringComparison.Ordinal)) return;
                _processingText = value;
                RaisePropertyChanged();
            }
        }

        public bool CanCancel
        {
            get => _cancellationToken != null;
        }

        public CancellationTokenSource CancellationToken
        {
            get => _cancellationToken;
            set
            {
                if (!Equals(value, _cancellationToken))
                {
                    _cancellationToken = value;
                    RaisePropertyChanged();
                    // CanCancel depends on the source, so the view is told it changed as well.
                    RaisePropertyChanged(nameof(CanCancel));
                }
            }
        }

        public void Cancel()
        {
            // Requires a non-null source, which is what CanCancel reports.
            _cancellationToken.Cancel();
            Status = "Stopping";
        }

        private int _updates;

        public void UpdateProgress(int step, double percentageDone)
        {
            Step = step;
            PercentageDone = percentageDone;

            IsQuestion = false;
            // The count drives the dots: successive calls show 1, 2, 3, then 0 dots, e.g. the
            // sixth call gives 6 % 4 = 2, "Processing..".
            _updates++;

            var dotsNum = _updates % 4;
            var processingText = "Processing";
            for (var i = 0; i < dotsNum; i++)
            {
                processingText += ".";
            }

            // Once any fraction is reported, the dots give way to the overall percentage, capped
            // at 100.
            if (PercentageDone > 0)
            {
                processingText = Math.Min(100, ProgressPercentage).ToString() + "%";
            }

            ProcessingText = processingText;
            // Raised again even when the text did not change.
            RaisePropertyChanged(nameof(ProcessingText));
        }

        public void AskQuestion(string question, Action<DialogResult> onAnswer)
        {
            Question = question;
            IsQuestion = true;
            // The callback is kept after an answer, so pressing Yes or No again calls it again.
            _onAnswer = onAnswer;
        }

        // ReSharper disable once UnusedMember.Global
        public void Yes()
        {
            // Bound from the view by name; does nothing until AskQuestion has stored a callback.
            _onAnswer?.Invoke(DialogResult.Yes);
        }

        // ReSharper disable once UnusedMember.Global
        public void No()
        {
            _onAnswer?.Invoke(DialogResult.No);
        }
    }
}
