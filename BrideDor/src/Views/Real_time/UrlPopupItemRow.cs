/*
 * A templated popup row that only sets its default style key; its look comes entirely from the
 * theme style for this type.
 */
using BrideDor.ViewModels.Real_time;
using BrideDor.ViewModels.Real_time.Tags.Open;
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Real_time
{
    public class UrlPopupItemRow : Control
    {
        static UrlPopupItemRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UrlPopupItemRow), new FrameworkPropertyMetadata(typeof(UrlPopupItemRow)));
        }
    }
}
