/*
 * ListBox that raises ItemClick with the data item of the ListBoxItem the user clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideDor.Rephrase
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }

    public class ListBoxEx : ListBox
    {
        public event ItemClickEventHandler ItemClick;

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Clicks land on elements inside an item's template, so the loop climbs from the
            // clicked element to its ListBoxItem, stopping at this list.
            var element = e.OriginalSource as DependencyObject;
            // Non-Visual elements such as text runs have no visual parent, so their logical parent
            // is used instead.
            while (element != null && !(element is ListBoxItem) && element != this)
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            // Clicks on empty space or the scrollbar end at this list and raise no event.
            if (element is ListBoxItem container)
                ItemClick?.Invoke(this, new ItemClickEventArgs(ItemContainerGenerator.ItemFromContainer(container)));
        }
    }
}
