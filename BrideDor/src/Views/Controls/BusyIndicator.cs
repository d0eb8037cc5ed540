/*
 * Lookless busy indicator: the static constructor points it at a default style for its own type.
 * Dependency properties hold whether it is busy, a corner radius, a text, a FontAwesome icon and a
 * spinner size, for a template to use. Icon defaults to CircleOutlineNotch and SpinnerSize to
 * 26.0.
 */
using System.Windows;
using System.Windows.Controls;
using FontAwesome.WPF;

namespace BrideDor.Views.Controls
{
	public class BusyIndicator : Control
	{
		#region Dependency Property Support

		static BusyIndicator()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof(BusyIndicator), new FrameworkPropertyMetadata( typeof(BusyIndicator) ) );
		}

		/// <summary />
		public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register( "IsBusy", typeof(bool), typeof(BusyIndicator) );

		/// <summary />
		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register( "CornerRadius", typeof(CornerRadius), typeof(BusyIndicator) );
		#region Experimental

		/// <summary>
		/// These three properties are registered with nameof, so the registered names always match
		/// their wrappers.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register( nameof(Text), typeof(string), typeof(BusyIndicator) );

		public static readonly DependencyProperty IconProperty = DependencyProperty.Register( nameof(Icon), typeof(FontAwesomeIcon), typeof(BusyIndicator), new PropertyMetadata( FontAwesomeIcon.CircleOutlineNotch ) );

		/// <summary>
		/// The default is written as 26.0 because registration checks that the default matches the
		/// double type, and a boxed int 26 would be rejected.
		/// </summary>
		public static readonly DependencyProperty SpinnerSizeProperty = DependencyProperty.Register( nameof(SpinnerSize), typeof(double), typeof(BusyIndicator), new PropertyMetadata( 26.0 ) );
		#endregion
		#endregion Dependency Property Support

		/// <summary>
		/// Gets or sets a value indicating whether this instance is busy.
		/// </summary>
		/// <value> <c>true</c> if this instance is busy; otherwise, <c>false</c>. </value>
		public bool IsBusy
		{
			// IsBusy starts false and CornerRadius all zeros, the type defaults WPF uses when no
			// metadata is given.
			get
			{
				return ( bool ) this.GetValue( IsBusyProperty );
			}
			set
			{
				this.SetValue( IsBusyProperty, value );
			}
		}

		/// <summary>
		/// Gets or sets the corner radius.
		/// </summary>
		/// <value>The corner radius.</value>
		public CornerRadius CornerRadius
		{
			get
			{
				return (CornerRadius)this.GetValue( CornerRadiusProperty );
			}
			set
			{
				this.SetValue( CornerRadiusProperty, value );
			}
		}

		#region Experimental

		public string Text
		{
			get => ( string )this.GetValue( TextProperty );
			set => this.SetValue( TextProperty, value );
		}

		public FontAwesomeIcon Icon
		{
			get => ( FontAwesomeIcon )this.GetValue( IconProperty );
			set => this.SetValue( IconProperty, value );
		}

		public double SpinnerSize
		{
			get => ( double )this.GetValue( SpinnerSizeProperty );
			set => this.SetValue( SpinnerSizeProperty, value );
		}
		#endregion Experimental
	}
}
