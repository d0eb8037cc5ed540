/*
 * Holds one suggestion line shown under a document tag, with its text and a link to that tag's
 * view model. Accepting the suggestion is passed to the parent tag, and nothing happens when no
 * parent is set.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.ViewModels.Sidebar
{
    public class SidebarSubItemTagSuggestionViewModel : ViewModelBase
    {
        private DocTagViewModel _parent;

        public SidebarSubItemTagSuggestionViewModel()
        {
        }

        private string _text = "";

        public string Text
        {
            get => _text;

            set
            {
                if (string.Equals(_text, value))
                {
                    return;
                }

                _text = value;
                RaisePropertyChanged();
            }
        }

        public DocTagViewModel Parent
        {
            get => _parent;

            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Delegates to the parent tag, which decides what the current suggestion is.
        /// </summary>
        internal void AcceptCurrentSuggestion()
        {
            Parent?.AcceptCurrentSuggestion();
        }
    }
}
