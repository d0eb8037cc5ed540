/*
 * Test double for IUserInteractions. Confirmations are answered at once with the result given to
 * the constructor. The exclamation and suggestion-popup calls only set public flags that a test
 * can inspect, the help and hide calls do nothing, and PopupIsVisible returns false.
 */
using System.Drawing;
using System.Windows;
using MelmeFen.HighlightsOverlay;
using MelmeFen.UserInteractions;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.UserInteractions
{
    /// <summary>
    /// IUserInteractions that tracks what happened to support unit testing
    /// </summary>
    public class TestUserInteractions : IUserInteractions
    {
        private readonly MessageBoxResult _confirmResult;

        public TestUserInteractions(MessageBoxResult confirmResult)
        {
            this._confirmResult = confirmResult;
        }

        public void ConfirmWithUser(string message, string caption, System.Action<MessageBoxResult> onResponse)
        {
            // Invokes the callback synchronously on the calling thread, so code under test sees
            // the answer before ConfirmWithUser returns.
            onResponse(_confirmResult);
        }

        public void ShowExclamation(string documentEmptyMessage, string emptyDocument)
        {
            ExclamationShow = true;
        }

        public void ShowSuggestionsPopup(DocTagViewModel docTagViewModel, System.Drawing.Point point, IOverlaidWindow window)
        {
            PopupShow = true;
        }

        public bool PopupIsVisible()
        {
            return false;
        }

        /// <summary>
        /// Get-only auto-property with no initializer and no constructor assignment, so it is
        /// always false.
        /// </summary>
        public bool ShowPopupWindow { get; }

        public void HelpPopup(HelpPageViewModel help, Rect helpLocation)
        {
        }

        public void HidePopup(IOverlaidWindow window)
        {
        }

        /// <summary>
        /// suggestions popup being shown
        /// </summary>
        public bool PopupShow { get; set; }

        /// <summary>
        /// exclamation point being shown
        /// </summary>
        public bool ExclamationShow { get; set; }
    }
}
