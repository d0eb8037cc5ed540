/*
 * Code-behind for the issue list. It lets callers scroll a given tag into view and shows a shadow
 * once the list is scrolled away from the top. It also keeps a placeholder grid row as tall as the
 * tone-detection control.
 */
using System.Windows;
using System.Windows.Controls;
using MelmeFen.SDK;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.Views.Real_time
{
    /// <summary>
    /// Interaction logic for RealtimeListControl.xaml
    /// </summary>
    public partial class RealtimeListControl
    {
        public RealtimeListControl()
        {
            InitializeComponent();
        }

        public void ScrollIntoView(DocTagViewModel tag)
        {
            this.ErrorsList.ScrollIntoView(tag);
        }

        private void ErrorsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The shadow is visible at any offset above zero and collapsed only when the list is
            // at its very top.
            ScrollShadow.Visibility = e.VerticalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToneDetectionControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Only height changes are copied, so width-only resizes leave the placeholder row
                // alone.
                ToneDetectionPlaceholderRow.Height = new GridLength(e.NewSize.Height);
            }
        }
    }
}
