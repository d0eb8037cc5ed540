/*
 * Tab item that never takes keyboard focus and selects itself on a left click that lands directly
 * on it. It carries an integer Score dependency property, which stays 0 until set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.Views.Controls
{
    public class PwaTabItem : TabItem
    {
        public static readonly DependencyProperty ScoreProperty =
            DependencyProperty.Register(nameof(Score), typeof(int), typeof(PwaTabItem));

        static PwaTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PwaTabItem),
                new FrameworkPropertyMetadata(typeof(PwaTabItem)));

            FocusableProperty.OverrideMetadata(typeof(PwaTabItem),
                new FrameworkPropertyMetadata(false));
        }

        public int Score
        {
            get => (int)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Source == this)
            {
                // SetCurrentValue keeps any binding on IsSelected intact. Clicks whose Source is a
                // child element fall through to the base handling unchanged.
                SetCurrentValue(IsSelectedProperty, true);

                e.Handled = true;
            }

            base.OnMouseLeftButtonDown(e);
        }
    }
}
