/*
 * Holds the tone-detector results as a list of tone items, plus a busy flag for the panel.
 * NotifyQueueBusy sets IsCalculating, and SetTones rebuilds the list and clears it again. The help
 * command opens a public web page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PRITENOOfficeMonitor;

namespace BrideDor.ViewModels.Goals
{
    public class ToneGoalViewModel : ViewModelBase
    {
        /// <summary>
        /// One collection instance for the object's lifetime; SetTones refills it in place, so
        /// bindings stay attached.
        /// </summary>
        public ObservableCollection<ToneItemViewModel> Tones { get; } =
            new ObservableCollection<ToneItemViewModel>();

        public ToneGoalViewModel()
        {
            HelpCommand = new RelayCommand(ShowHelp);
        }

        private bool _isCalculating;
        public bool IsCalculating
        {
            get => _isCalculating;
            private set
            {
                if (_isCalculating == value)
                {
                    return;
                }

                _isCalculating = value;
                RaisePropertyChanged(nameof(IsCalculating));
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public ICommand HelpCommand { get; }

        public void SetTones(IEnumerable<string> tones, long? documentType)
        {
            // Clearing and then adding raises one reset, then one add per tone.
            if (Tones.Count > 0)
            {
                Tones.Clear();
            }

            foreach (var tone in tones)
            {
                // The document type is passed to each item so its vote tracking can report it.
                Tones.Add(new ToneItemViewModel(tone, documentType));
            }

            // Cleared only after the new list is in place.
            IsCalculating = false;
        }

        internal void NotifyQueueBusy()
        {
            IsCalculating = true;
        }

        private void ShowHelp()
        {
            // The URL comes from the settings object, keyed by the given page name.
            System.Diagnostics.Process.Start(PritenoSettings.Instance.GetPublicWebsiteUrl("tone-detector-for-emails"));
        }
    }
}
