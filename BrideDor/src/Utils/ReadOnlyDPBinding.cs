/*
 * Mirrors a dependency property of the attached element, including a read-only one, onto a binding
 * path. SourceValue follows SourceProperty through a one-way binding, and its change callback
 * copies each new value into TargetValue. TargetValue then pushes the value to TargetPath through
 * a OneWayToSource binding. SourceProperty and TargetPath must be set before attaching, since they
 * are read only then.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace BrideDor.Utils
{
    public class ReadOnlyDPBinding : Behavior<FrameworkElement>
    {
        #region SourceValueProperty Definition
        /// <summary>
        /// Private relay property; its callback is the only thing that writes TargetValue.
        /// </summary>
        static readonly DependencyProperty SourceValueProperty =
            DependencyProperty.Register("SourceValue", typeof(Object), typeof(ReadOnlyDPBinding), new PropertyMetadata(OnSourceValueChanged));
        #endregion
        #region TargetValueProperty Definition
        static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(Object), typeof(ReadOnlyDPBinding));
        #endregion

        public DependencyProperty SourceProperty { get; set; }
        public String TargetPath { get; set; }

        #region Overrides
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            BindingOperations.SetBinding(
                this,
                SourceValueProperty,
                new Binding
                {
                    Path = new PropertyPath(SourceProperty),
                    Source = AssociatedObject,
                    Mode = BindingMode.OneWay
                }
            );

            // This binding has no Source, so TargetPath resolves against the context the behavior
            // itself inherits.
            BindingOperations.SetBinding(
                this, 
                TargetValueProperty,
                new Binding(TargetPath) { Mode = BindingMode.OneWayToSource }
            );
        }

        /// <summary>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </summary>
        protected override void OnDetaching()
        {
            // Clearing both values removes the bindings, so later changes on the element no longer
            // reach the target.
            ClearValue(TargetValueProperty);
            ClearValue(SourceValueProperty);
            base.OnDetaching();
        }
        #endregion

        #region OnSourceValueChanged
        static void OnSourceValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(TargetValueProperty, e.NewValue);
        }
        #endregion
    }
}
