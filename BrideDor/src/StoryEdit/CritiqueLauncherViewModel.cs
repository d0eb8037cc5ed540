/*
 * Supplies the text, image and button behaviour of the critique launcher for the EmptyDocument and
 * LongDocument modes. Every display property is a switch over Mode, so changing Mode re-announces
 * all of them, and any other mode yields null text. The two RelayCommands route button presses by
 * mode. Each path either just raises Dismissed, or first records a UI action and sets Result and
 * then raises Dismissed so the hosting dialog closes. Result therefore stays null when an
 * empty-document prompt is dismissed or the dialog is closed directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PRITENOOfficeMonitor;
using System;

namespace BrideDor.StoryEdit
{
    public class CritiqueLauncherViewModel : ViewModelBase
    {
        private CritiqueLauncherMode mode;
        private CritiqueLauncherResult? result;

        public CritiqueLauncherViewModel(CritiqueLauncherMode mode)
        {
            Mode = mode;
            PrimaryButtonCommand = new RelayCommand(PrimaryButtonCommand_Execute);
            SecondaryButtonCommand = new RelayCommand(SecondaryButtonCommand_Execute);
        }

        public CritiqueLauncherMode Mode
        {
            get { return mode; }
            private set
            {
                // Assigning the current mode again is skipped and raises no notifications. The
                // constructor sets Mode starting from the field's default, so a mode equal to the
                // enum's default value announces nothing, which does no harm before any binding
                // exists.
                if (mode == value)
                {
                    return;
                }
                mode = value;
                // Every dependent display property is computed from Mode. All of them must be
                // re-announced for bindings to refresh.
                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Body1));
                RaisePropertyChanged(nameof(Body2));
                RaisePropertyChanged(nameof(PrimaryButtonText));
                RaisePropertyChanged(nameof(SecondaryButtonText));
                RaisePropertyChanged(nameof(ImageSource));
                RaisePropertyChanged(nameof(Mode));
            }
        }

        public CritiqueLauncherResult? Result
        {
            get { return result; }
            private set
            {
                // Null means no choice has been made yet. Setting the same value again raises no
                // change notification.
                if (Result == value)
                {
                    return;
                }
                result = value;
                RaisePropertyChanged(nameof(Result));
            }
        }

        public string Header
        {
            get
            {
                // Header text appears only when Mode equals the enum's default (zero) value. For
                // every other mode the header is null.
                if (Mode == default(CritiqueLauncherMode))
                {
                    return "Chapter Critique";
                }
                return null;
            }
        }

        public string Title
        {
            get
            {
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return "Let's get started";
                    case CritiqueLauncherMode.LongDocument:
                        return "Get better feedback on longer stories";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Body1 and Body2 are virtual, so a derived view model can replace the wording. Both
        /// return null for modes other than the two handled here.
        /// </summary>
        public virtual string Body1
        {
            get
            {
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return "Start writing, or paste your story here, before running Chapter Critique.";
                    case CritiqueLauncherMode.LongDocument:
                        return "Chapter Critique works best on texts of less than 4,000 words.";
                    default:
                        return null;
                }
            }
        }

        public virtual string Body2
        {
            get
            {
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return "The report works best on stories of less than 4,000 words. For longer stories, we recommend using Manuscript Analysis.";
                    case CritiqueLauncherMode.LongDocument:
                        return "To get comprehensive feedback on longer works—including whole manuscripts—we recommend using Manuscript Analysis.";
                    default:
                        return null;
                }
            }
        }

        public string PrimaryButtonText
        {
            get
            {
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return "Start Writing";
                    case CritiqueLauncherMode.LongDocument:
                        return "Use Manuscript Analysis";
                    default:
                        return null;
                }
            }
        }

        public RelayCommand PrimaryButtonCommand { get; }

        public string SecondaryButtonText
        {
            get
            {
                // EmptyDocument has no secondary text. This matches
                // SecondaryButtonCommand_Execute, which throws in that mode.
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return null;
                    case CritiqueLauncherMode.LongDocument:
                        return "Run Chapter Critique";
                    default:
                        return null;
                }
            }
        }

        public RelayCommand SecondaryButtonCommand { get; }

        public string ImageSource
        {
            get
            {
                switch (Mode)
                {
                    case CritiqueLauncherMode.EmptyDocument:
                        return "/BrideDor;component/Assets/Icon_Starting.png";
                    case CritiqueLauncherMode.LongDocument:
                        return "/BrideDor;component/Assets/Icon_Manual.png";
                    default:
                        return null;
                }
            }
        }

        public event EventHandler Dismissed;

        /// <summary>
        /// Records a named UI action under the StoryEditReport location. It is used here for the
        /// two choices and by the dialog for its close button.
        /// </summary>
        public void TrackUIAction(string eventName) => AppInsights.TrackEvent(ProductMetricsType.UIActions, eventName, ProductMetricsLocation.StoryEditReport);

        /// <summary>
        /// In EmptyDocument mode the primary button only dismisses, recording nothing and leaving
        /// Result null. In LongDocument mode it selects Manuscript Analysis. Any other mode throws
        /// InvalidOperationException.
        /// </summary>
        private void PrimaryButtonCommand_Execute()
        {
            switch (Mode)
            {
                case CritiqueLauncherMode.EmptyDocument:
                    Dismissed?.Invoke(this, EventArgs.Empty);
                    break;
                case CritiqueLauncherMode.LongDocument:
                    OnClickManuscriptAnalysis();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Only LongDocument offers a secondary choice. Invoking it in any other mode throws
        /// InvalidOperationException.
        /// </summary>
        private void SecondaryButtonCommand_Execute()
        {
            switch (Mode)
            {
                case CritiqueLauncherMode.LongDocument:
                    OnClickCritique();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private void OnClickCritique()
        {
            TrackUIAction("Select Critique");
            // Result is set before Dismissed is raised, so the handler that closes the dialog
            // already sees the choice. For example, pressing "Run Chapter Critique" in
            // LongDocument mode leaves Result == Critique once the dialog has closed.
            Result = CritiqueLauncherResult.Critique;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        private void OnClickManuscriptAnalysis()
        {
            TrackUIAction("Select Manuscript Analysis");
            Result = CritiqueLauncherResult.ManuscriptAnalysis;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
