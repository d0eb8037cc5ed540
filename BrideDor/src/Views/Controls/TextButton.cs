/*
 * Button derived from PwaButtonBase that adds two styling properties: TextWrapping, defaulting to
 * NoWrap, and IconPlacement, defaulting to Left. It takes its default style from the resource
 * keyed by its own type.
 */
using System.Windows;
using PRITENO.UI;

namespace BrideDor.Views.Controls
{
    public class TextButton : PwaButtonBase
    {
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(nameof(TextWrapping),
            typeof(TextWrapping), typeof(TextButton), new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty IconPlacementProperty = DependencyProperty.Register("IconPlacement",
            typeof(IconPlacementMode), typeof(TextButton), new PropertyMetadata(IconPlacementMode.Left));

        static TextButton()
        {
            // Points default style lookup at a style keyed by TextButton rather than whatever key
            // the base class uses.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextButton),
                new FrameworkPropertyMetadata(typeof(TextButton)));
        }

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);

            set => SetValue(TextWrappingProperty, value);
        }

        public IconPlacementMode IconPlacement
        {
            get => (IconPlacementMode)GetValue(IconPlacementProperty);
            set => SetValue(IconPlacementProperty, value);
        }
    }
}
