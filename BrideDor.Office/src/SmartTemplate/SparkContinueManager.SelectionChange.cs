/*
 * Decides when the spark button may appear at the Word caret, and hides it whenever the selection
 * changes, text is typed or any key other than the hot key reaches the keyboard hook. The
 * constructor subscribes a global keyboard hook and the editor's TextTyped event, and DisposeCore
 * removes both. HandleSelectionChange does nothing once the manager is disposed. Pressing
 * Alt+Shift+K in the active window runs the hot key path instead of hiding the button. Visibility
 * is judged from the paragraph around a collapsed selection, and the user text is read backwards
 * from the caret.
 */
using ManagedOffice;
using Microsoft.Office.Interop.Word;
using BrideDor.PwaService;
using MelmeFen;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Input.KeyboardAndMouse;

using BrideDor.Spark;


namespace BrideDor.SmartTemplate
{
    /// <summary>
    /// Responsible for the spark button.
    /// </summary>
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "<Pending>")]
    public class SparkContinueManager : SparkContinueManagerBase
    {
        readonly ManagedDocument _document;
        readonly Func<ManagedSelection> _getSelection;
        /// <summary>
        /// Checked on each hot key press, so the shortcut only acts while this window is active.
        /// </summary>
        readonly Func<bool> _isWindowActive;

        public SparkContinueManager(
            ManagedDocument document,
            IAnalysisContext analysisContext,
            Window highlightWindow,
            Func<ManagedSelection> getSelection,
            Func<bool> isWindowActive) : base(analysisContext, highlightWindow)
        {
            // Starts at -1, a value no selection end takes; ShouldShowButton stores the caret end
            // here each time it returns true.
            _selectionEndWhenButtonLastShown = -1;
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _getSelection = getSelection ?? throw new ArgumentNullException(nameof(getSelection));
            _isWindowActive = isWindowActive ?? throw new ArgumentNullException(nameof(isWindowActive));

            // Both subscriptions are undone in DisposeCore, so the shared keyboard monitor stops
            // calling into a disposed instance.
            KeyboardMonitor.Instance.AddHook(OnKeyboardInput);
            AnalysisContext.Window.TextEditor.TextTyped += OnTextTyped;
        }

        public void HandleSelectionChange(ManagedSelection sel)
        {
            if (IsDisposed)
                return;

            HandleSelectionChangeCore(sel);
        }

        protected override void DisposeCore()
        {
            AnalysisContext.Window.TextEditor.TextTyped -= OnTextTyped;
            KeyboardMonitor.Instance.RemoveHook(OnKeyboardInput);

            base.DisposeCore();
        }

        protected override bool ShouldShowButton()
        {
            if (ShouldNotShowButton())
                return false;

            // The selection is disposed when the check finishes, so the SelectionInfo must not
            // outlive this call.
            using (var sel = _getSelection())
                return ShouldShowButton(new SelectionInfo(sel));
        }

        bool ShouldShowButton(SelectionInfo sel)
        {
            if (ShouldNotShowButton())
                return false;

            var start = sel.Start;
            var end = sel.End;
            // Only a collapsed caret can show the button; a real selection falls through to false.
            if (start == end)
            {
                using (var range = sel.Selection.Range)
                {
                    // EndOf extends the range to the paragraph end and returns how far it moved; 1
                    // means only the paragraph mark was passed, so the caret sits at the end of
                    // the paragraph's text.
                    var moved = range.EndOf(WdUnits.wdParagraph, WdMovementType.wdExtend);
                    if (moved == 1)
                    {
                        moved = range.StartOf(WdUnits.wdParagraph, WdMovementType.wdExtend);
                        // Negative means the range grew backwards over text in this paragraph,
                        // which ShouldShowButtonForText then judges; 0 means the caret starts an
                        // empty paragraph.
                        if (moved < 0)
                        {
                            if (ShouldShowButtonForText(range.Text))
                            {
                                _selectionEndWhenButtonLastShown = end;
                                return true;
                            }
                        }
                        else if (moved == 0)
                        {
                            // For an empty paragraph, look back up to 50 characters, clamped at
                            // the document start (a caret at 30 gives start 0), and show the
                            // button if any of that text is not whitespace.
                            range.Start = Math.Max(start - 50, 0);
                            if (!StringEx.IsNullOrWhiteSpaceEx(range.Text))
                            {
                                _selectionEndWhenButtonLastShown = end;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        void HandleSelectionChangeCore(ManagedSelection sel)
        {
            HideButton();
        }

        LRESULT OnKeyboardInput(int code, WPARAM wParam, LPARAM lParam, ref bool handled)
        {
            if ((ushort)wParam.Value == 'K')
            {
                var hiWord = PInvoke.HIWORD((int)lParam.Value);

                // Bit 15 of the high word is the release flag and bit 14 the auto-repeat flag, so
                // only the first press of K with Alt and Shift held qualifies.
                if ((hiWord & 0x8000) != 0x8000 &&
                    (hiWord & 0x4000) != 0x4000 &&
                    IsKeyDown(VIRTUAL_KEY.VK_MENU) &&
                    IsKeyDown(VIRTUAL_KEY.VK_SHIFT) &&
                    _isWindowActive() &&
                    AnalysisContext.AllowRephraseAndSparks)
                {
                    Trace.Write("Spark:(UI:KeyDown) ");
                    OnHotKey();
                    handled = true;
                    // Marking the event handled and returning 1 reports the keystroke as consumed.
                    return (LRESULT)1;
                }
            }

            // Every other key event, including releases and repeats, hides the button.
            HandleSelectionChangeCore(default);
            return default;
        }

        void OnTextTyped(object sender, EventArgs e)
        {
            HandleSelectionChangeCore(default);
        }

        protected override void UpdateButtonVisibility()
        {
        }

        protected override string GetUserTextCore()
        {
            using (var sel = _getSelection())
                using (var range = sel.Range)
                {
                    var tokens = new string(CharEx.AllWhiteSpaceCharacters.ToArray());
                    // Steps back over the whitespace before the caret, so the text ends at the
                    // last visible character.
                    range.MoveWhile(tokens, /* wdBackward */ -1073741823);
                    // Then widens the range up to 4000 characters back and on to the start of that
                    // paragraph, so the result begins at a paragraph boundary.
                    range.MoveStart(WdUnits.wdCharacter, -4000);
                    range.StartOf(WdUnits.wdParagraph, WdMovementType.wdExtend);

                    return range.Text;
                }
        }

        /// <summary>
        /// GetKeyState sets the high bit while the key is held down.
        /// </summary>
        bool IsKeyDown(VIRTUAL_KEY key) => (PInvoke.GetKeyState((Int32)key) & 0x8000) == 0x8000;

        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "<Pending>")]
        private class SelectionInfo
        {
            int? _start;
            int? _end;

            public SelectionInfo(ManagedSelection selection)
            {
                Selection = selection ?? throw new ArgumentNullException(nameof(selection));
            }

            public ManagedSelection Selection { get; }

            /// <summary>
            /// Start and End are each read from the selection once and then cached.
            /// </summary>
            public int Start => _start ?? (_start = Selection.Start).Value;
            public int End => _end ?? (_end = Selection.End).Value;
        }
    }
}
