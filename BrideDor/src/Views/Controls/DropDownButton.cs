/*
 * Turns a toggle button into a drop-down opener whose panel is the template's PART_Popup showing
 * DropDownContent. IsDropDownOpen binds two-way by default, so a template binding can write the
 * popup's state back to it. OnApplyTemplate hooks the popup's placement callback and Closed event.
 * Closing the popup unchecks the button, and Escape clears IsDropDownOpen.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BrideDor.Views.Controls
{
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty IsDropDownOpenProperty
            = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Custom is the popup mode that asks CustomPopupPlacementCallback for positions, so
        /// PositionPopup is only used while the placement stays Custom.
        /// </summary>
        public static readonly DependencyProperty DropDownPlacementProperty
            = DependencyProperty.Register("DropDownPlacement", typeof(PlacementMode), typeof(DropDownButton),
                new PropertyMetadata(PlacementMode.Custom));

        public static readonly DependencyProperty DropDownContentProperty
            = DependencyProperty.Register("DropDownContent", typeof(object), typeof(DropDownButton),
                null);

        public static readonly DependencyProperty CornerRadiusProperty
            = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DropDownButton)); 

        private Popup _dropDownPopup;

        static DropDownButton()
        {
            // Makes WPF look up the theme style keyed to this type, which must supply PART_Popup.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton),
                new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

     
        public DropDownButton()
        {
        }

       
        public bool IsDropDownOpen
        {
            get { return (bool) GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        
        public PlacementMode DropDownPlacement
        {
            get { return (PlacementMode) GetValue(DropDownPlacementProperty); }
            set { SetValue(DropDownPlacementProperty, value); }
        }

     
        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

     
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius) GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

     
        public override void OnApplyTemplate()
        {
            // unsubscribe from popup events
            if (_dropDownPopup != null)
            {
                // Detaches from the previous popup before the template is replaced, so the
                // discarded popup keeps no callback or handler into this button.
                _dropDownPopup.ClearValue(Popup.CustomPopupPlacementCallbackProperty);
                _dropDownPopup.Closed -= OnDropDownClosed;
            }

            base.OnApplyTemplate();

            // Null when the template has no Popup named PART_Popup; the button then gets no custom
            // positioning and never unchecks on close.
            _dropDownPopup = GetTemplateChild("PART_Popup") as Popup;

            // Ensure that events are subscribed to only once
            if (_dropDownPopup != null)
            {
                _dropDownPopup.CustomPopupPlacementCallback = PositionPopup;
                _dropDownPopup.Closed += OnDropDownClosed;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseDropDown();
            }

            base.OnKeyUp(e);
        }

        private void OnDropDownClosed(object sender, System.EventArgs e)
        {
            // When the pointer is over the button, the click that closed the popup toggles
            // IsChecked on its own; unchecking here too would let that click check it again.
            if (!IsMouseDirectlyOver)
            {
                IsChecked = false;
            }
        }

        private void CloseDropDown()
        {
            if (IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }

            // Gives pointer input back to other elements once the drop-down is dismissed.
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Offsets are relative to the button's top-left. For a 100x30 button, a 200x150 popup and
        /// a margin of 10 on every side: x = 100-200-10 = -110, below y = 30-10 = 20, above y =
        /// -(150-10) = -140. WPF tries the first entry and uses the second if the first does not
        /// fit on screen.
        /// </summary>
        private CustomPopupPlacement[] PositionPopup(Size popupSize, Size targetSize, Point offset)
        {
            var popup = _dropDownPopup;
            var border = popup.Child as FrameworkElement;
            var margin = border?.Margin ?? new Thickness(0);

            var posLeft = targetSize.Width - popupSize.Width - margin.Left;
            var posTop = targetSize.Height - margin.Top + 0;
            var posBottom = -(popupSize.Height - margin.Bottom + 0);

            var primaryAxis = PopupPrimaryAxis.Vertical;
            return new[]
            {
                new CustomPopupPlacement(new Point(posLeft, posTop), primaryAxis),
                new CustomPopupPlacement(new Point(posLeft, posBottom), primaryAxis)
            };
        }
    }
}
