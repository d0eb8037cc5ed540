/*
 * Represents one detected tone, turning its internal name into a display label and icon. It lets
 * the user vote on the tone once, either agree or disagree. Both vote commands share the CanVote
 * predicate, so after either vote both are disabled. Each vote also records a tracking event
 * carrying the tone name and document type.
 */
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PRITENOOfficeMonitor;

namespace BrideDor.ViewModels.Goals
{
    public class ToneItemViewModel : ObservableObject
    {
        public ToneItemViewModel(string name, long? documentType)
        {
            Name = name;
            DocumentType = documentType;

            VoteUpCommand = new RelayCommand(VoteUp, CanVote);
            VoteDownCommand = new RelayCommand(VoteDown, CanVote);
        }

        public string Name { get; }
        /// <summary>
        /// Recomputed on every read from Name.
        /// </summary>
        public string DisplayName => GetDisplayName();
        public long? DocumentType { get; }

        /// <summary>
        /// Resource key is the name plus "Image", e.g. "ToneJoyImage"; the result is null if the
        /// key is missing or the resource is not a DrawingImage.
        /// </summary>
        public ImageSource Icon => Application.Current.TryFindResource($"{Name}Image") as DrawingImage;

        private bool _hasVotedUp;
        public bool HasVotedUp
        {
            get => _hasVotedUp;
            private set
            {
                if (_hasVotedUp == value)
                {
                    return;
                }

                _hasVotedUp = value;
                RaisePropertyChanged(nameof(HasVotedUp));
            }
        }

        private bool _hasVotedDown;
        public bool HasVotedDown
        {
            get => _hasVotedDown;
            private set
            {
                if (_hasVotedDown == value)
                {
                    return;
                }

                _hasVotedDown = value;
                RaisePropertyChanged(nameof(HasVotedDown));
            }
        }

        public RelayCommand VoteUpCommand { get; }
        public RelayCommand VoteDownCommand { get; }

        private string GetDisplayName()
        {
            // Known names map to adjectives. Any other name goes to the default branch, where a
            // null Name would throw.
            switch (Name)
            {
                case "TonePoliteness":
                    return "Polite";
                case "ToneImpoliteness":
                    return "Impolite";
                case "ToneConfidence":
                    return "Confident";
                case "TonePositivity":
                    return "Positive";
                case "ToneNegativity":
                    return "Negative";
                case "ToneSwearing":
                    return "Sweary";
                case "ToneNeutral":
                    return "Neutral";
                case "ToneFear":
                    return "Scared";
                case "ToneJoy":
                    return "Joyful";
                case "ToneSurprise":
                    return "Surprised";
                case "ToneAnger":
                    return "Angry";
                case "ToneDisgust":
                    return "Disgusted";
                case "ToneSadness":
                    return "Sad";
                default:
                    // Removes every "Tone" substring, e.g. "ToneCalm" becomes "Calm".
                    return Name.Replace("Tone", "");
            }
        }

        private void VoteUp()
        {
            HasVotedUp = true;
            // Both commands share CanVote, so both must be told that it changed, or the other
            // button would stay enabled.
            VoteUpCommand.RaiseCanExecuteChanged();
            VoteDownCommand.RaiseCanExecuteChanged();
            TrackUIAction(Name + " - agreed");
        }

        private void VoteDown()
        {
            HasVotedDown = true;
            VoteUpCommand.RaiseCanExecuteChanged();
            VoteDownCommand.RaiseCanExecuteChanged();
            TrackUIAction(Name + " - disagreed");
        }

        /// <summary>
        /// One vote per item: once either flag is set, both commands report false.
        /// </summary>
        private bool CanVote() => !HasVotedUp && !HasVotedDown;

        private void TrackUIAction(string eventName)
        {
            AppInsights.TrackEvent(ProductMetricsType.None, eventName, ProductMetricsLocation.ToneDetector, null, new System.Collections.Generic.Dictionary<string, string>
            {
                ["tone"] = Name,
                ["documentType"] = DocumentType.HasValue ? DocumentType.ToString() : null
            }, false);
        }
    }
}
