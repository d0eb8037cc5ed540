/*
 * Handles the popup list's code-behind. It repositions the hosting popup when the list's height
 * changes, selects mouse-clicked items through the view model, and opens the term base web page
 * from the pencil icon.
 */
using BrideDor.PritenoService;
using BrideDor.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.InlineAssistant.TermAutoComplete
{
    /// <summary>
    /// Interaction logic for TermBasePopupView.xaml
    /// </summary>
    public partial class TermBasePopupView : UserControl
    {
        public TermBasePopupView()
        {
            InitializeComponent();
            this.SizeChanged += TermBasePopupView_SizeChanged;
        }

        private void TermBasePopupView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The parent is the popup that set this view as its Child.
            var popup = this.Parent as InlineAssistantPopup<TermBaseItem>;
            popup.UpdatePosition(e.NewSize.Height);
        }

        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as ListBoxItem).DataContext as TermBaseItem;
            e.Handled = true; // so that it is not forwarded to text editor - it may change the selection of the range by mistake
            (DataContext as TermBasePopupViewModel).SelectItem(item);
        }

        private void OpenTermWebpageEditor(object sender, MouseButtonEventArgs e)
        {
            UrlHelper.OpenUrl(PritenoSettings.Instance.PritenoWebsitePath + "en/app/termbase");
        }
    }
}
