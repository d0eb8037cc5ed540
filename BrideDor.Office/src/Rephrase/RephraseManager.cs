/*
 * Opens a rephrase toolbar popup over the overlay's window when a left-button drag on the
 * highlight overlay produces a new, non-blank Word selection outside any table. A rephrase request
 * from that toolbar reads the selection and widens a copy of it to whole sentences. That copy goes
 * to the view model's interactions, which show the rephrase popup. Scrolling, editor focus loss
 * and a collapsed selection close the toolbar. Dispose detaches the overlay and window events, and
 * HandleSelectionChange and the rephrase request check the disposed flag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight.Ioc;
using ManagedOffice;
using Microsoft.Office.Interop.Word;
using BrideDor.SmartTemplate;
using BrideDor.ViewModels;
using MelmeFen;
using MelmeFen.Dpi;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Rephrase;
using MelmeFen.Utils;
using PRITENOTextObjectModel;

using Point = System.Drawing.Point;

namespace BrideDor.Rephrase
{
    public class RephraseManager : RephraseManagerBase, IDisposable
    {
        private readonly ManagedApplication _app;
        private readonly AnalysisViewModel _vm;
        private readonly BaseNativeWindow _officeWindow;
        private readonly HighlightOverlay _overlay;
        private readonly ITextUtils _textUtils;
        /// <summary>
        /// Created lazily on first open and reused afterwards, so the RequestRephrase subscription
        /// is added only once.
        /// </summary>
        private RephraseToolbarPopup _rephraseToolbarPopup;
        private bool _disposed;
        /// <summary>
        /// Start and end offsets captured at mouse down. The field is cleared on mouse up, and null
        /// means no snapshot is pending.
        /// </summary>
        private (int, int)? _selectionOffsetsWhenMouseDown;

        public RephraseManager(ManagedApplication app, AnalysisViewModel vm, HighlightOverlay overlay, ITextUtils textUtils = null)
        {
            this._app = app ?? throw new ArgumentNullException(nameof(app));
            this._vm = vm ?? throw new ArgumentNullException(nameof(vm));
            // A direct cast, so a view model whose Window is not a BaseNativeWindow makes the
            // constructor throw InvalidCastException.
            this._officeWindow = (BaseNativeWindow)vm.Window;
            this._overlay = overlay ?? throw new ArgumentNullException(nameof(overlay));
            // When no text utilities are passed in, the default instance from the SimpleIoc
            // container is used.
            this._textUtils = textUtils ?? SimpleIoc.Default.GetInstance<ITextUtils>();

            this._officeWindow.RequestHidePopupsOnScroll += this.OnRequestHidePopupsOnScroll;

            this._overlay.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this._overlay.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this._overlay.EditorLostFocus += this.OnEditorLostFocus;
        }

        public void HandleSelectionChange(ManagedSelection sel)
        {
            if (this._disposed)
            {
                return;
            }

            var popup = this._rephraseToolbarPopup;

            // Closes an open toolbar once the selection has collapsed to a caret, because there is
            // no text left to rephrase.
            if (popup?.IsOpen == true && IsSelectionEmpty(sel))
            {
                popup.IsOpen = false;
            }
        }

        public void CloseRephraseToolbar()
        {
            if (this._rephraseToolbarPopup != null && this._rephraseToolbarPopup.IsOpen)
            {
                this._rephraseToolbarPopup.IsOpen = false;
            }
        }

        public void Dispose()
        {
            if (this._disposed)
            {
                return;
            }

            this._officeWindow.RequestHidePopupsOnScroll -= this.OnRequestHidePopupsOnScroll;

            this._overlay.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
            this._overlay.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this._overlay.EditorLostFocus -= this.OnEditorLostFocus;

            // Closing before dropping the reference keeps the popup from staying on screen with
            // nothing that can close it later.
            if (this._rephraseToolbarPopup != null)
            {
                this._rephraseToolbarPopup.IsOpen = false;
                this._rephraseToolbarPopup = null;
            }

            this._disposed = true;
        }

        private void OnMouseLeftButtonDown(object sender, EventArgs e)
        {
            if (this._disposed || !this._vm.AllowRephraseAndSparks)
            {
                return;
            }

            // Snapshots the selection before the drag so that mouse up can tell whether the click
            // actually changed it.
            this._selectionOffsetsWhenMouseDown = this.GetSelectionOffsets();
        }

        private void OnMouseLeftButtonUp(object sender, HandledEventArgs e)
        {
            if (this._disposed || !this._vm.AllowRephraseAndSparks)
            {
                return;
            }

            // With a snapshot from mouse down, the comparison runs at once and can mark the event
            // handled before it returns.
            if (this._selectionOffsetsWhenMouseDown.HasValue)
            {
                var oldSelectionOffsets = this._selectionOffsetsWhenMouseDown.Value;
                // Cleared before the check so that a stale snapshot is never compared against a
                // later release.
                this._selectionOffsetsWhenMouseDown = null;
                if (IsRephraseOrSparksEnabled && this.ShouldOpenRephraseToolbar(oldSelectionOffsets))
                {
                    e.Handled = true;
                    this.OpenRephraseToolbar();
                }
            }
            else
            {
                // Without a mouse-down snapshot, the current offsets act as the baseline. The
                // check is queued on the dispatcher, so it only opens the toolbar if the selection
                // has changed by the time the queued action runs.
                var oldSelectionOffsets = this.GetSelectionOffsets();

                TaskRunner.Instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The manager may have been disposed between queuing this action and running
                    // it.
                    if (this._disposed)
                    {
                        return;
                    }

                    if (IsRephraseOrSparksEnabled && this.ShouldOpenRephraseToolbar(oldSelectionOffsets))
                    {
                        e.Handled = true;
                        this.OpenRephraseToolbar();
                    }
                }));
            }
        }

        private void OnEditorLostFocus(object sender, EventArgs e)
        {
            // There is a situation that if text is empty
            // when user got focus from rephrase popup back to editor
            // and then clicked again outside of editor
            // rephrase popup was hided unexpectedly.
            if (this._rephraseToolbarPopup?.IsActive ?? false)
            {
                return;
            }

            this.CloseRephraseToolbar();
        }

        /// <summary>
        /// Returns true only when the selection lies outside any table, differs from the snapshot,
        /// is not empty and has non-whitespace text. For example, a snapshot of (10,10) and a
        /// selection of (10,25) with text "hello world" opens the toolbar. A plain click that
        /// leaves (10,10), or a re-click that keeps (10,25) unchanged, does not.
        /// </summary>
        private bool ShouldOpenRephraseToolbar((int, int) oldSelectionOffsets)
        {
            using (var selection = this._app.Selection)
            using (var tables = selection.Tables)
            {
                // Any table in the selection suppresses the toolbar, whatever text is selected.
                if (tables.Count > 0)
                {
                    return false;
                }

                var (start, end) = this.GetOffsets(selection);
                return (start, end) != oldSelectionOffsets
                    && start != end
                    && !string.IsNullOrWhiteSpace(selection.Text);
            }
        }

        private void OpenRephraseToolbar()
        {
            if (this._disposed)
            {
                return;
            }

            // The popup is built once per manager with the view model's interactions and is
            // reopened on later selections.
            if (this._rephraseToolbarPopup == null)
            {
                this._rephraseToolbarPopup = new RephraseToolbarPopup(this._vm.Interactions);
                this._rephraseToolbarPopup.RequestRephrase += this.OnRequestRephrase;
            }

            // Set on every open so the popup is positioned against the overlay's current highlight
            // window.
            this._rephraseToolbarPopup.PlacementTarget = this._overlay.HighlightWindow;

            // The popup is opened inside a system-aware DPI context. That context is only in force
            // while IsOpen is set and is left when the block ends.
            using (new DpiContextBlock(DpiContext.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE))
            {
                this._rephraseToolbarPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows a rephrase popup for the current selection. Without template options it rephrases
        /// the first sentence of the selection. With template options it rejects text that is too
        /// long, and otherwise rephrases the sentence-widened range. The requester's
        /// TaskCompletionSource is always completed, either with an exception or with null.
        /// </summary>
        private async void OnRequestRephrase(object sender, RequestRephraseEventArgs e)
        {
            try
            {
                if (this._disposed)
                {
                    return;
                }

                using var selection = this._app.Selection;
                if (selection == null)
                {
                    return;
                }

                using var range = selection.Range;
                // Duplicate gives an independent Word range, so expanding it to whole sentences
                // leaves the original selection range unchanged.
                var rangeDup = range.Duplicate(string.Empty);
                rangeDup.Expand(WdUnits.wdSentence);

                if (e.SmartTemplateOptions == null)
                {
                    // Only the first sentence of the raw selection is sent, while the sentence
                    // count lets the popup know how many sentences the selection spans, starting
                    // at index 0.
                    var result = await this._textUtils.GetFirstSentenceAsync(range).WithUIContext();

                    var options = new RephraseOptions
                    {
                        SentenceCount = result.SentenceCount,
                        CurrentSentenceIndex = 0,
                        Selection = rangeDup,
                        AnalysisContext = this._vm,
                    };

                    // Collapsing the Word selection to its end leaves only a caret. The text to
                    // rephrase is still held in rangeDup.
                    selection.Collapse(WdCollapseDirection.wdCollapseEnd);
                    this._vm.Interactions.ShowRephrasePopupAsync(result.Sentence, options);
                }
                else if (SmartTemplateHelper.IsTextTooLong(range.Text, e.SmartTemplateOptions, out string lengthMessage, out string paraphraseMessage))
                {
                    // The requester's task faults with both messages. The TrySetResult in finally
                    // then has no effect, because the task is already completed.
                    e.TaskCompletionSource.SetException(new RequestRephraseException(lengthMessage, paraphraseMessage));
                    return;
                } else {
                    var options = new ExtendedRephraseOptions
                    {
                        SmartTemplateOptions = e.SmartTemplateOptions,
                        Selection = rangeDup,
                        AnalysisContext = this._vm,
                    };

                    selection.Collapse(WdCollapseDirection.wdCollapseEnd);
                    this._vm.Interactions.ShowRephrasePopupAsync(rangeDup, options);
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so whoever awaits the request
                // is never left waiting.
                e.TaskCompletionSource.TrySetResult(null);
            }
        }

        private void OnRequestHidePopupsOnScroll(object sender, EventArgs e)
        {
            this.CloseRephraseToolbar();
        }

        private (int from, int to) GetSelectionOffsets()
        {
            using (var selection = this._app.Selection)
            {
                return this.GetOffsets(selection);
            }
        }

        private (int from, int to) GetOffsets(ManagedSelection? selection)
        {
            // A null selection gives (0,0), which looks the same as a caret at the document start.
            return selection == null ? (0, 0) : (selection.Start, selection.End);
        }

        /// <summary>
        /// Checks whether the given selection is a caret. If its COM wrapper has already been
        /// released, it reads the application's current selection instead.
        /// </summary>
        private bool IsSelectionEmpty(ManagedSelection sel)
        {
            bool IsEmpty(ManagedSelection selection)
            {
                return selection.Start == selection.End;
            }

            try
            {
                return IsEmpty(sel);
            }
            catch (InvalidComObjectException)
            {
                using (var selection = this._app.Selection)
                {
                    return IsEmpty(selection);
                }
            }
        }
    }
}
