/*
 * Shows the user's snippets in an inline popup that opens on a start character. That character
 * comes from the user's details, or is a backslash if none is set. The popup starts empty and
 * fills through ReloadItems, which the base popup calls on each show and a thread-pool timer calls
 * every thirty minutes. Each request sends the last ETag and stores the new one, and a null result
 * leaves the current items. Picking a snippet passes its HTML content to the callback. Dispose
 * stops the timer before the base class ends the popup.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using BrideDor.InlineAssistant.Snippet;
using BrideDor.PritenoService;
using TelroRia.SDK.Model;

namespace BrideDor.InlineAssistant.Snippet
{
    /// <summary>
    /// Represents a popup provides Snippet functionality.
    /// </summary>
    public class SnippetPopup : InlineAssistantPopup<SnippetFolderItemModel>
    {
        private readonly SnippetPopupView _snippetView;
        private readonly SnippetPopupViewModel _snippetViewModel;
        private readonly ISnippetService _snippetService;
        /// <summary>
        /// Starts null and is replaced by the ETag of each non-null service result.
        /// </summary>
        private string _eTag;

        /// <summary>
        /// The popup begins with no snippets and no ETag, so the first reload supplies the list.
        /// </summary>
        public static SnippetPopup Create(Action<string, string> callback)
        {
            return new SnippetPopup(null, null, callback);
        }

        private SnippetPopup(System.Collections.Generic.List<SnippetFolderItemModel> snippets, string eTag, Action<string, string> callback)
        {
            // A null list becomes an empty one before it is passed to the view model.
            if (snippets == null)
            {
                snippets = new System.Collections.Generic.List<SnippetFolderItemModel>();
            }

            _eTag = eTag;
            _snippetService = new SnippetService();
            _snippetView = new SnippetPopupView();
            _snippetViewModel = new SnippetPopupViewModel(snippets);
            Callback = callback;
            DataContext = _snippetViewModel;
            Child = _snippetView;
            ShortcutKey = AuthenticationService.Current.User.Details?.SnippetStartCharacter ?? "\\";
            StartPollingTimer();
        }

        public override InlineAssistantPopupViewModel<SnippetFolderItemModel> ViewModel => _snippetViewModel;

        /// <summary>
        /// Get the current selected snippet.
        /// </summary>
        /// <returns></returns>
        public override string GetSelectedContent()
        {
            VerifyAccess();

            // Returning null here makes the base key handler skip the callback and just end the
            // popup.
            if (_snippetViewModel.SelectedItem == null)
            {
                return null;
            }
            else
            {
                return _snippetViewModel.SelectedItem.ContentHtml;
            }
        }

        public override void ScrollIntoCurrentItem()
        {
            VerifyAccess();

            // Reads the list box's own selection rather than the view model's.
            var currentItem = _snippetView.SnippetListBox.SelectedItem;
            if (currentItem == null)
            {
                return;
            }

            _snippetView.SnippetListBox.ScrollIntoView(currentItem);
        }

        public override string GetSearchString()
        {
            VerifyAccess();
            // Puts the shortcut back in front of the typed text; for example, shortcut "\" and
            // search "sig" give "\sig", which becomes the callback's first argument.
            return this.ShortcutKey + ViewModel.SearchString;
        }

        public override bool CanInsertWithSpacebar()
        {
            VerifyAccess();

            // The space key inserts only on an exact match that ignores case, such as typed "sig"
            // against a snippet whose Shortcut is "SIG".
            return _snippetViewModel.SelectedItem != null && _snippetViewModel.SelectedItem.Shortcut.Equals(_snippetViewModel.SearchString, StringComparison.OrdinalIgnoreCase);
        }

        public override async Task ReloadItems()
        {
            var result = await _snippetService.GetSnippets(_eTag);
            if (result != null)
            {
                // The ETag and the items are updated on the UI thread, because the timer tick runs
                // this method on a thread-pool thread.
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    _eTag = result.ETag;
                    ViewModel.LoadItems(result.Snippets);
                }));
            }
        }

        public override void Dispose()
        {
            // The timer is stopped first so that no reload can start after the popup has ended.
            _pollingTimer?.Dispose();
            _pollingTimer = null;

            base.Dispose();
        }

        private const int POLLING_INTERVAL = 30 * 60000; //30 minutes

        public override bool AllowSpace => false;

        public override string FeatureName => "SnippetInlineAssistant";

        private System.Threading.Timer _pollingTimer;

        private void StartPollingTimer()
        {
            // The interval is used both as the first delay and as the period, so the first refresh
            // happens one interval after construction.
            _pollingTimer = new System.Threading.Timer(OnTimerTick, null, POLLING_INTERVAL, POLLING_INTERVAL);
        }

        private void OnTimerTick(object state)
        {
            // The reload is not awaited; only a faulted task is handled, by passing its exception
            // to the global error handler.
            ReloadItems().ContinueWith(t => PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
