/*
 * Code-behind for the snippet popup: it passes each new height to the hosting
 * InlineAssistantPopup, hands a left-button press on a list item to the view model's SelectItem,
 * and opens the website's snippets page when the icon is clicked. The view model is read from
 * DataContext, so DataContext must be set before items are pressed.
 */
using BrideDor.Utils;
using TelroRia.SDK.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.InlineAssistant.Snippet;
public partial class SnippetPopupView : UserControl
{
    public SnippetPopupView() 
    {
        App.EnsureApp();
        InitializeComponent();
        SizeChanged += SnippetPopupView_SizeChanged;
    }

    private void SnippetPopupView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Update the height of the parent popup to match the new SizeContent so the popup keeps its location
        (Parent as InlineAssistantPopup<SnippetFolderItemModel>)!.UpdatePosition(e.NewSize.Height);
    }

    private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
    {
        var item = (sender as ListBoxItem)!.DataContext as SnippetFolderItemModel;
        e.Handled = true;    // Prevent a mouse up, which would cause the item to be selected twice...
        (DataContext as SnippetPopupViewModel).SelectItem(item);
    }

    private void OpenSnippetWebpageEditor(object sender, MouseButtonEventArgs e)
    {
        UrlHelper.OpenUrl(PritenoSettings.Instance.GetWebsiteUrl("en/app/snippets"));
    }
}
