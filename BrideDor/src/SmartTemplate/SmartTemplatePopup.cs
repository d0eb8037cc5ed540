/*
 * Hosts the control in a transparent popup with a shadow and rounded corners. The popup is placed
 * below the highlight window at a rectangle given on each open. Opening adds a keyboard hook that
 * closes the popup on Escape and subscribes to the context's HidingPopup; closing removes both.
 * Because this hangs off IsOpen changes, it also happens when the popup closes itself after an
 * outside click (StaysOpen is false). On close, a metric is recorded unless a button was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelmeFen;
using MelmeFen.SmartTemplate;
using PRITENOOfficeMonitor;
using Windows.Win32;
using PRITENO.UI;
using GalaSoft.MvvmLight.Ioc;
using MelmeFen.UserInteractions;

namespace BrideDor.SmartTemplate
{
    public class SmartTemplatePopup : Popup
    {
        private readonly IAnalysisContext _analysisContext;
        private readonly Window _highlightWindow;
        private readonly SmartTemplateOptions _options;
        private readonly SmartTemplateControl _control;

        static SmartTemplatePopup()
        {
            // The change callback is registered for this type only, so every IsOpen change,
            // whatever sets it, goes through OnIsOpenChanged.
            IsOpenProperty.OverrideMetadata(typeof(SmartTemplatePopup), new FrameworkPropertyMetadata(((d, e) => ((SmartTemplatePopup)d).OnIsOpenChanged(e))));
        }

        public SmartTemplatePopup(IAnalysisContext analysisContext, Window highlightWindow, SmartTemplateOptions options)
        {
            // Not null-checked, but OnIsOpenChanged uses its Interactions on every open and close.
            _analysisContext = analysisContext;
            _highlightWindow = highlightWindow ?? throw new ArgumentNullException(nameof(highlightWindow));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            _control = new SmartTemplateControl(_analysisContext, options, null, this);
            _control.RequestClose += OnRequestClose;

            Child = CreateChild();

            AllowsTransparency = true;
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
            PlacementTarget = _highlightWindow;
        }

        public SmartTemplatePopupViewModel ViewModel => _control.ViewModel;

        public void Open(System.Windows.Rect placementRectangle)
        {
            // The rectangle is set before IsOpen so that the opening placement uses it.
            PlacementRectangle = placementRectangle;
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (!_control.AnyButtonClicked)
            {
                AppInsights.TrackEvent(ProductMetricsType.UI, "ClosePopup", ProductMetricsLocation.PopupWindow, _options.FeatureName);
            }
        }

        private UIElement CreateChild()
        {
            var clippingBorder = new ClippingBorder
            {
                Child = _control
            };
            // The inner border is clipped with the same corner radius as the shadow border, so the
            // content does not overflow the rounded corners.
            clippingBorder.SetResourceReference(Border.CornerRadiusProperty, "priteno-border-radius-l");

            var shadowBorder = new ShadowBorder
            {
                Shadow = Shadow.Large,
                AutoMargin = true,
                Child = clippingBorder,
            };
            shadowBorder.SetResourceReference(Border.BackgroundProperty, "background");
            shadowBorder.SetResourceReference(Border.CornerRadiusProperty, "priteno-border-radius-l");

            return shadowBorder;
        }

        private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            var keyboardMonitor = SimpleIoc.Default.GetInstance<IKeyboardMonitor>();

            if ((bool)e.NewValue)
            {
                // The hook and the subscription are added here and removed in the branch below,
                // which keeps them paired with open and close.
                keyboardMonitor.AddHook(FilterKeyboardMessage);

                _analysisContext.Interactions.HidingPopup += OnHidingPopup;
            }
            else
            {
                _analysisContext.Interactions.HidingPopup -= OnHidingPopup;

                keyboardMonitor.RemoveHook(FilterKeyboardMessage);
            }
        }

        private void OnHidingPopup(object sender, HidePopupEventArgs e)
        {
            Close();
        }

        private void OnRequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private Windows.Win32.Foundation.LRESULT FilterKeyboardMessage(int code, Windows.Win32.Foundation.WPARAM wParam, Windows.Win32.Foundation.LPARAM lParam, ref bool handled)
        {
            try
            {
                // The low word of wParam is compared with the Escape virtual-key code.
                if ((ushort)wParam.Value == 0x1b /* VK_ESCAPE */)
                {
                    // "Prior to Windows 2000, the key-transition bit (31) was set to 0 if the key was pressed and 1 if it was being released."
                    // ... so we actually need to do the opposite check, instead!

                    var flags = PInvoke.HIWORD((int)lParam.Value);
                    // HIWORD holds bits 16 to 31 of lParam: 0x4000 is bit 30 (the previous key
                    // state) and 0x8000 is bit 31 (the transition state). Both clear means a first
                    // key-down, so key repeats and key releases don't close the popup again.
                    if ((flags & 0x4000L) != 0x4000L &&
                        (flags & 0x8000L) != 0x8000L)
                    {
                        Close();
                        handled = true;
                        // Reports the key as handled and returns a non-zero result.
                        return (Windows.Win32.Foundation.LRESULT)(IntPtr)1;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and not rethrown, so nothing escapes the hook callback, and
                // the method falls through to a zero result.
                GlobalExceptionHandler.LogError(exc);
            }
            return (Windows.Win32.Foundation.LRESULT)(IntPtr)0;
        }
    }
}
