/*
 * Wraps one replacement text of a tag together with its index in the tag's suggestion list.
 * Accepting it calls back into the owning DocTagViewModel.ApplySuggestion, which replaces the
 * range's text and reports the index with the accept action.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// One of the replacements a tag suggests.
    /// </summary>
    public class DocTagSuggestionViewModel : ObservableObject
    {
        private bool _isHovered;
        private ICommand _acceptCommand;

        public DocTagSuggestionViewModel(DocTagViewModel tag, string text, int index)
        {
            Tag = tag;
            // A null suggestion becomes empty, so accepting it sets the range's text to an empty
            // string.
            Text = text ?? "";
            Index = index;
        }

        public DocTagViewModel Tag { get; }

        public string Text { get; }

        public int Index { get; }

        public ICommand AcceptCommand => _acceptCommand ?? (_acceptCommand = new DelegateCommand(_ => Accept()));

        public bool IsHovered
        {
            get => _isHovered;
            set => Set(ref _isHovered, value);
        }

        public void Accept()
        {
            Tag.ApplySuggestion(this, false, false);
        }

        /// <summary>
        /// Same replacement as Accept, but it passes moveNext and openPopup as true on to the
        /// parent list.
        /// </summary>
        public void AcceptAndMoveNext()
        {
            Tag.ApplySuggestion(this, true, true);
        }
    }
}
