/*
 * Holds one glossary term shown in the popup, with change notification so bound views update.
 * SearchString records which typed text matched the term, and KeyWord is that text trimmed.
 */
using GalaSoft.MvvmLight;

namespace BrideDor.InlineAssistant.TermAutoComplete
{
    public class TermBaseItem : ViewModelBase
    {
        private string _text;
        private string _description;
        private string _searchString;

        public string Text
        {
            get => _text;
            set
            {
                // Setters skip equal values, so no redundant change notifications are raised.
                if (string.Equals(_text, value))
                {
                    return;
                }
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }


        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (string.Equals(_searchString, value))
                {
                    return;
                }
                _searchString = value;
                // KeyWord has no field of its own, so its change is raised here too. For example,
                // a SearchString of "app " gives a KeyWord of "app".
                RaisePropertyChanged("KeyWord");
                RaisePropertyChanged(nameof(SearchString));
            }
        }

        public string KeyWord => SearchString?.Trim();

        public TermBaseItem() { }
    }
}
