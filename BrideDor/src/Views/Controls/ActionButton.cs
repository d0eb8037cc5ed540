/*
 * Button subclass with its own default style key, so its look comes from a style keyed by the
 * ActionButton type. It adds three dependency properties that templates can bind to: Icon,
 * VerticalIconOffset and IsCompact. The class stores these values and holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Controls
{
    public class ActionButton : Button
    {
        #region Dependency Property Support

        static ActionButton()
        {
            // Without this override the button would use the plain Button style; the key makes WPF
            // look up a style for ActionButton instead.
            DefaultStyleKeyProperty.OverrideMetadata( typeof(ActionButton), new FrameworkPropertyMetadata( typeof(ActionButton) ) );
        }

        /// <summary />
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register( "Icon", typeof(object), typeof(ActionButton) );

        /// <summary />
        public static readonly DependencyProperty VerticalIconOffsetProperty = DependencyProperty.Register( "VerticalIconOffset", typeof(double), typeof(ActionButton) );
        
        /// <summary />
        public static readonly DependencyProperty IsCompactProperty = DependencyProperty.Register( "IsCompact", typeof(bool), typeof(ActionButton) );
        #endregion Dependency Property Support

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public object Icon
        {
            // Icon is typed object and registered without metadata, so it defaults to null and
            // accepts any value.
            get { return this.GetValue( IconProperty ); }
            set { this.SetValue( IconProperty, value ); }
        }
        
        /// <summary>
        /// Gets or sets the double value for the icons vertical offset
        /// in cases where FontAwesomeIcon is used.  This is a workaround for the 
        /// vertical placement of the icon i.e. vertical centering.
        /// </summary>
        /// <value>
        /// The vertical icon offset.
        /// </value>
        public double VerticalIconOffset
        {
            // Registered without a default, so the offset starts at 0.0.
            get { return (double)this.GetValue(VerticalIconOffsetProperty); }
            set { this.SetValue(VerticalIconOffsetProperty, value); }
        }

        /// <summary>
        /// Indicates if the button is compact
        /// </summary>
        public bool IsCompact
        {
            // Defaults to false, since no metadata is given.
            get { return (bool)GetValue(IsCompactProperty); }
            set { SetValue(IsCompactProperty, value); }
        }

    }
}
