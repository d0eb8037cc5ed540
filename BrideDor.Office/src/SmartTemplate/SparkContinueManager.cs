/*
 * Decides when to offer continuing the text at the caret in a Word document and reacts to the
 * Alt+Shift+K hotkey. The constructor subscribes to the shared keyboard monitor and the editor's
 * TextTyped event, and DisposeCore removes both subscriptions. ShouldShowButton accepts only a
 * collapsed caret that sits just before the paragraph mark. It then checks either the paragraph
 * text or, at a paragraph start, the 50 preceding characters, and it records the caret end when it
 * offers. GetUserTextCore returns the text before the caret without trailing whitespace, reaching
 * back up to 4000 characters and then to that paragraph's start.
 */
using BrideDor.Spark;
using MelmeFen;
using MelmeFen.Spark;
using MelmeFen.Spark.ViewModel;
using System;
using TelroRia.SDK.Api.Account;
using BrideDor.Loggers;
using TelroRia.SDK.Api.Spark;
using TelroRia.SDK.Api.Spark.SmartTemplate;
using System.Windows;
using Microsoft.Office.Interop.Word;
using ManagedOffice;
using Windows.Win32.Foundation;
using static Windows.Win32.PInvoke;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;
using BrideDor.Implementation;

namespace BrideDor.SmartTemplate
{
    public class SparkContinueManager : SparkContinueManagerBase
    {
        private readonly ManagedDocument _document;
        private readonly Func<ManagedSelection> _getSelection;
        private readonly Func<bool> _isWindowActive;
        /// <summary>
        /// Caret end recorded when the button was last offered; -1 until then.
        /// </summary>
        private int _selectionEndWhenButtonLastShown = -1;

        public SparkContinueManager(ManagedDocument document, IAnalysisContext analysisContext, System.Windows.Window highlightWindow, Func<ManagedSelection> getSelection, Func<bool> isWindowActive) :
            base(analysisContext, highlightWindow)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _getSelection = getSelection ?? throw new ArgumentNullException(nameof(getSelection));
            _isWindowActive = isWindowActive ?? throw new ArgumentNullException(nameof(isWindowActive));

            // These subscriptions keep this object reachable until DisposeCore removes them.
            KeyboardMonitor.Instance.AddHook(OnKeyboardInput);
            base.AnalysisContext.Window.TextEditor.TextTyped += OnTextTyped;
        }

        public void HandleSelectionChange(ManagedSelection sel)
        {
            if (IsDisposed)
                return;

            HandleSelectionChangeCore(sel);
        }

        protected override void DisposeCore()
        {
            base.AnalysisContext.Window.TextEditor.TextTyped -= OnTextTyped;
            KeyboardMonitor.Instance.RemoveHook(OnKeyboardInput);

            base.DisposeCore();
        }

        protected override bool ShouldShowButton()
        {
            if (base.ShouldNotShowButton())
                return false;

            // The selection object is disposed right after the check; SelectionInfo only borrows
            // it.
            using (ManagedSelection sel = _getSelection())
                return ShouldShowButton(new SelectionInfo(sel));
        }

        private bool ShouldShowButton(SelectionInfo sel)
        {
            if (base.ShouldNotShowButton())
                return false;

            int start = sel.Start;
            int end = sel.End;

            // Any non-empty selection never shows the button.
            if (start == end)
            {
                using (ManagedRange rg = sel.Selection.Range)
                {
                    // EndOf extends the range to the paragraph end and returns how far it moved; 1
                    // means only the paragraph mark followed the caret.
                    int count = rg.EndOf(WdUnits.wdParagraph, WdMovementType.wdExtend);
                    if (count == 1)
                    {
                        // The selection goes to the end of the paragraph
                        count = rg.StartOf(WdUnits.wdParagraph, WdMovementType.wdExtend);

                        // For example, a caret after "Hello." makes StartOf return -6, and the
                        // range then spans the whole paragraph.
                        if (count < 0)
                        {
                            // There is text at the start of the paragraph
                            // If it is a complete sentences, then offer to complete it

                            if (ShouldShowButtonForText(rg.Text))
                            {
                                _selectionEndWhenButtonLastShown = end;
                                return true;
                            }
                        }
                        else if (count == 0)
                        {
                            // We are at the start of a paragraph

                            // Check the previous paragraph - we don't know why the selection was changed, so check both the current and new paragraphs.
                            rg.Start = Math.Max(start - 50, 0);

                            // The range now runs from 50 characters before the caret, clamped at
                            // 0, to the paragraph end; a caret at 200 checks from 150, and a caret
                            // at 30 checks from 0.
                            if (!StringEx.IsNullOrWhiteSpaceEx(rg.Text))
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

        private void HandleSelectionChangeCore(ManagedSelection sel)
        {
        }

        private LRESULT OnKeyboardInput(int code, WPARAM wParam, LPARAM lParam, ref bool handled)
        {
            if ((ushort)wParam.Value == (ushort)VIRTUAL_KEY.VK_K)
            {
                // Only react when the key goes down and is not being repeated.
                int lParamInt = HIWORD((int)lParam.Value);
                // HIWORD takes lParam's upper 16 bits; bit 15 is set on release and bit 14 on
                // auto-repeat, so both clear means a fresh press.
                bool isFirstKeyDown = (lParamInt & 0x8000) != 0x8000 && (lParamInt & 0x4000) != 0x4000;

                if (isFirstKeyDown && IsKeyDown(VIRTUAL_KEY.VK_MENU) && IsKeyDown(VIRTUAL_KEY.VK_SHIFT) && _isWindowActive() && AnalysisContext.AllowRephraseAndSparks)
                {
                    OnHotKey();
                    // Setting handled and returning 1 keeps the hotkey from reaching Word.
                    handled = true;
                    return (LRESULT)1;
                }
            }

            // Every other key, including K without the modifiers, is passed on with 0.
            HandleSelectionChangeCore(null);

            return (LRESULT)0;
        }

        private void OnTextTyped(object sender, EventArgs e)
        {
            HandleSelectionChangeCore(null);
        }

        protected override void UpdateButtonVisibility()
        {
        }

        protected override string GetUserTextCore()
        {
            // Get the text in this para - Only up to the selection
            using (ManagedSelection sel = _getSelection())
            using (ManagedRange rg = sel.Range)
            {
                string whitespace = new String(CharEx.AllWhiteSpaceCharacters.ToArray());
                // Moves backward over any whitespace character before the caret; the count is
                // large enough for a run of any length.
                rg.MoveWhile(whitespace, -1073741823);

                // Reaches back up to 4000 characters, clamped at the document start, then extends
                // to the start of the paragraph found there.
                rg.MoveStart(WdUnits.wdCharacter, -4000);
                rg.StartOf(WdUnits.wdParagraph, WdMovementType.wdExtend);

                return rg.Text;
            }
        }

        private bool IsKeyDown(VIRTUAL_KEY key)
        {
            // The high bit of GetKeyState is set while the key is held.
            return (GetKeyState((int)key) & 0x8000) == 0x8000;
        }

        /// <summary>
        /// Caches Start and End so each is read from Word at most once.
        /// </summary>
        private class SelectionInfo
        {
            private int? _start;
            private int? _end;

            public SelectionInfo(ManagedSelection selection)
            {
                Selection = selection ?? throw new ArgumentNullException(nameof(selection));
            }

            public ManagedSelection Selection { get; }

            /// <summary>
            /// The first read stores the value and later reads return it.
            /// </summary>
            public int Start => _start ?? (_start = Selection.Start).Value;

            public int End => _end ?? (_end = Selection.End).Value;
        }
    }
}
