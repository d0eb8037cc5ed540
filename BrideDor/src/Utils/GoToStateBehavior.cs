/*
 * Moves the attached element to the visual state named by StateName each time that property
 * changes, without transition animations.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace BrideDor.Utils
{
    public class GoToStateBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty StateNameProperty = DependencyProperty.Register("StateName",
            typeof(string),
            typeof(GoToStateBehavior),
            new PropertyMetadata(OnStateNameChanged));

        public string StateName
        {
            get => (string)GetValue(StateNameProperty);
            set => SetValue(StateNameProperty, value);
        }

        private static void OnStateNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GoToStateBehavior)d).OnStateNameChanged();
        }

        private void OnStateNameChanged()
        {
            var element = AssociatedObject;
            var stateName = StateName;
            // Skipped while unattached or for a null name; nothing reapplies the state on attach,
            // so a value set earlier takes effect only on its next change.
            if (element != null && stateName != null) VisualStateManager.GoToElementState(element, stateName, false);
        }
    }
}
