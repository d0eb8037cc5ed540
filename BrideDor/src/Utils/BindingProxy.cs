/*
 * Wraps a single object in a Freezable dependency property, so a binding set on Value can be
 * referenced elsewhere as a resource.
 */
using System.Windows;

namespace BrideDor.Utils
{
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (object),
            typeof (BindingProxy));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Freezable requires this factory for cloning; it returns a fresh, empty proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
