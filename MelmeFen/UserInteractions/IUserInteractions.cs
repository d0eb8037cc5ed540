using System;
using System.Threading;
using System.Threading.Tasks;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Rephrase;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using PRITENOTextObjectModel;
using Point = System.Drawing.Point;
using Rect = System.Windows.Rect;

namespace MelmeFen.UserInteractions
{
    /// <summary>
    /// The dialogs and popups the analysis shows to the user, over one document window.
    /// </summary>
    public interface IUserInteractions
    {
        event EventHandler<HidePopupEventArgs> HidingPopup;

        event EventHandler RephraseTargetChanged;

        IOverlaidWindow Window { get; }

        bool ShowPopupWindow { get; }

        bool AllowReportIncorrect { get; }

        bool AllowViewReportForGoal { get; }

        bool IsMouseOverSuggestionsPopup { get; }

        /// <summary>The range the rephrase popup works on, while it is shown.</summary>
        IOfficeRange RephraseTarget { get; }

        void ConfirmWithUser(object message, string caption, Action<bool> onResponse, string primaryButtonText = null, string secondaryButtonText = null);

        void ShowExclamation(string message, string caption);

        void ShowSuggestionsPopup(DocTagViewModel docTagViewModel, Point point);

        Task ShowRephrasePopupAsync(IRange targetRange, RephraseOptionsBase options, CancellationToken cancellationToken = default);

        bool PopupIsVisible();

        void HelpPopup(HelpPageViewModel help, Rect helpLocation);

        void HidePopup(HidePopupReason reason = HidePopupReason.Other);

        void ReportIncorrectSuggestion(DocTagViewModel tag, bool moveNext);

        void NotifyEditorLostFocus();
    }
}
