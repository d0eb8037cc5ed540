/*
 * Code-behind for the popup's list: it re-places the parent popup when its height changes, selects
 * an item on mouse down, and opens the term-base web page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideDor.Utils;

namespace BrideDor.InlineAssistant.TermAutoComplete;

public partial class TermBasePopupView : UserControl
{
  #region Constructors

  public TermBasePopupView()
  {
    App.EnsureApp();

    InitializeComponent();

    SizeChanged += TermBasePopupView_SizeChanged;
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// The parent popup is repositioned with the new height.
  /// </summary>
  private void TermBasePopupView_SizeChanged(object sender, SizeChangedEventArgs e)
  {
    (Parent as InlineAssistantPopup<TermBaseItem>).UpdatePosition(e.NewSize.Height);
  }

  #endregion

  private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
  {
    var termBaseItem = (sender as ListBoxItem).DataContext as TermBaseItem;
    // Marking the event handled keeps it from going further; selection is then done through the
    // view model.
    e.Handled = true;

    var termBasePopupViewModel = DataContext as TermBasePopupViewModel;
    termBasePopupViewModel.SelectItem(termBaseItem);
  }

  private void OpenTermWebpageEditor(object sender, MouseButtonEventArgs e)
  {
    // The address comes from settings with the term-base path appended.
    var url = PritenoSettings.Instance.GetWebsiteUrl("en/app/termbase");
    UrlHelper.OpenUrl(url);
  }
}
