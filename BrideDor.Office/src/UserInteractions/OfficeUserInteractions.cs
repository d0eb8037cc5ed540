/*
 * Adapts the shared user-interaction logic to Office. Popups close when the editor loses focus,
 * and rephrase targets are built as Word ranges measured by the window's highlight overlay. While
 * a popup is open, a keyboard hook closes it on Escape. The hook is added to
 * KeyboardMonitor.Instance when the popup opens and removed when it closes, so Escape is
 * intercepted only while a popup is shown.
 */
using ManagedOffice;
using BrideDor.PritenoService.Models.EditorService;
using BrideDor.Rephrase;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.RebindHighlights;
using MelmeFen.UserInteractions;
using MelmeFen.PritenoService.Models.Context;
using MelmeFen.Office;
using MelmeFen.WordHighlights;
using PRITENOTextObjectModel;
using System;
using Windows.Win32;
using System.Windows;
using PRITENOOfficeMonitor;
using LRESULT = Windows.Win32.Foundation.LRESULT;
using WPARAM = Windows.Win32.Foundation.WPARAM;
using LPARAM = Windows.Win32.Foundation.LPARAM;

namespace BrideDor.UserInteractions
{
    public class OfficeUserInteractions : UserInteractions
    {
        private const ushort VK_ESCAPE = 0x1B;

        public OfficeUserInteractions(IOverlaidWindow window,  Func<bool> getSelectionChangeTracking, IAnalysisContext analysisContext)
            : base(window,  getSelectionChangeTracking, analysisContext)
        {
        }

        public override void NotifyEditorLostFocus()
        {
            HidePopup();
        }

        public override void HidePopup(HidePopupReason reason = HidePopupReason.ExplicitCall)
        {
            base.HidePopup(reason);
            // Scrolling also calls HidePopupsOnScroll on native windows, in addition to what the
            // base class hides.
            if (reason == HidePopupReason.EditorScrolled)
            {
                if (Window is BaseNativeWindow baseNativeWindow)
                {
                    baseNativeWindow.HidePopupsOnScroll();
                }
            }
        }

        protected override IOfficeRange CreateRephraseTargetRange(IRange range)
        {
            // The cast requires range to be a ManagedRange; the overlay measures the new range
            // only when the window has a HighlightOverlay.
            var target = new WordRange((ManagedRange)range, false, range.Text);
            (HighlightOverlayBase.FromDocumentWindow(Window) as HighlightOverlay)?.Measure(target);
            return target;
        }

        protected override void OnPopupIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                KeyboardMonitor.Instance.AddHook(FilterKeyboardMessage);
            }
            else
            {
                KeyboardMonitor.Instance.RemoveHook(FilterKeyboardMessage);
            }
        }

        private LRESULT FilterKeyboardMessage(int code, WPARAM wParam, LPARAM lParam, ref bool handled)
        {
            try
            {
                // In a WH_KEYBOARD hook, wParam is the virtual-key code and lParam carries the key
                // flags; HIWORD takes bits 16 to 31.
                if ((ushort)wParam.Value == VK_ESCAPE)
                {
                    var key = PInvoke.HIWORD((int)lParam.Value);
                    // In the high word, 0x4000 is the previous-key-state flag and 0x8000 is the
                    // transition flag, so only the first key-down of Escape closes the popup;
                    // auto-repeats and the key-up pass through.
                    if ((key & 0x4000) != 0x4000 && (key & 0x8000) != 0x8000)
                    {
                        Popup.HidePopup();
                        handled = true;
                        return new LRESULT(1); // Message eaten by this handler
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalExceptionHandler.LogError(exception);
            }

            // Returning default with handled still false lets KeyboardMonitor try the next
            // delegate and then call CallNextHookEx.
            return default;
        }
    }
}
