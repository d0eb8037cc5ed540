/*
 * Holds the state for a license problem message: the message text, whether renewal is needed, and
 * three request flags a view can set when the user asks to contact, renew or open settings. Each
 * setter returns early on an unchanged value, so change notifications fire only on real changes.
 */
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.MessageWithLink
{
    public class LicenseProblemsViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for NeedsRenewing; false until set.
        /// </summary>
        private bool _needsRenewing;

        public bool NeedsRenewing
        {
            get { return _needsRenewing; }
            set
            {
                if (_needsRenewing == value)
                {
                    return;
                }

                _needsRenewing = value;
                RaisePropertyChanged("NeedsRenewing");
            }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                // Ordinal comparison, so text that differs only by case still counts as a change
                // and notifies; two nulls count as equal.
                if (string.Equals(_message, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        private bool _contactRequested;

        /// <summary>
        /// Nothing here reacts to the request flags. Because the setter ignores a value equal to
        /// the current one, a second request while the flag is still true raises no notification
        /// unless something resets it to false first.
        /// </summary>
        public bool ContactRequested
        {
            get { return _contactRequested; }
            set
            {
                if (_contactRequested == value)
                {
                    return;
                }

                _contactRequested = value;
                RaisePropertyChanged("ContactRequested");
            }
        }

        private bool _renewRequested;

        public bool RenewRequested
        {
            get { return _renewRequested; }
            set
            {
                if (_renewRequested == value)
                {
                    return;
                }

                _renewRequested = value;
                RaisePropertyChanged("RenewRequested");
            }
        }

        private bool _settingsRequested;

        public bool SettingsRequested
        {
            get { return _settingsRequested; }
            set
            {
                if (_settingsRequested == value)
                {
                    return;
                }

                _settingsRequested = value;
                RaisePropertyChanged("SettingsRequested");
            }
        }
    }
}
