/*
 * Code-behind for a suggestion row that exposes a dropdown-open flag, the current suggestion and
 * the suggestion list as dependency properties for the markup to bind to. Pointer handlers on the
 * combo box open the dropdown while the pointer is over it and close it when the pointer leaves or
 * its direct-over state changes. Clicking the item that is already selected accepts that
 * suggestion. A left click on an element backed by a document tag suggestion accepts it and moves
 * on, and hover state is copied onto that view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelmeFen;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.ViewModels.TextSuggestions;
using MelmeFen.Views;
using BrideDor.ViewModels.Sidebar;

namespace BrideDor.Views.Sidebar.Suggestions
{
    /// <summary>
    /// Interaction logic for UcSubItemSuggestion.xaml
    /// </summary>
    public partial class UcSubItemSuggestion : UserControl
    {
        
        /// <summary>
        /// Starts false, so the dropdown stays closed until the pointer enters the combo box.
        /// </summary>
        public static readonly DependencyProperty IsDDOpenProperty =
            DependencyProperty.Register("IsDDOpen", typeof(bool), 
                typeof(UcSubItemSuggestion), new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentSuggestionProperty =
            DependencyProperty.Register("CurrentSuggestion",
                typeof(SidebarSubItemTagSuggestionViewModel), typeof(UcSubItemSuggestion));



        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof(List<SidebarSubItemTagSuggestionViewModel>), typeof(UcSubItemSuggestion));
        
        public UcSubItemSuggestion()
        {
            InitializeComponent();
        }

        public bool IsDDOpen
        {
            get => (bool)GetValue(IsDDOpenProperty);
            set => SetValue(IsDDOpenProperty, value);
        }

        public SidebarSubItemTagSuggestionViewModel CurrentSuggestion
        {
            get => (SidebarSubItemTagSuggestionViewModel)GetValue(CurrentSuggestionProperty);
            set => SetValue(CurrentSuggestionProperty, value);
        }

        public List<SidebarSubItemTagSuggestionViewModel> Suggestions
        {
            get => (List<SidebarSubItemTagSuggestionViewModel>)GetValue(SuggestionsProperty);
            set => SetValue(SuggestionsProperty, value);
        }
        
        /// <summary>
        /// Opening on enter and closing on leave makes the dropdown follow the pointer rather than
        /// clicks.
        /// </summary>
        private void cb_MouseEnter(object sender, MouseEventArgs e)
        {
            IsDDOpen = true;
        }

        private void cb_MouseLeave(object sender, MouseEventArgs e)
        {
            IsDDOpen = false;
        }

        /// <summary>
        /// Any change in the direct-over state closes the dropdown, including the pointer moving
        /// onto a child element of the combo box.
        /// </summary>
        private void cb_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsDDOpen = false;
        }

        /// <summary>
        /// Picking the item that is already selected leaves the selection unchanged, so the
        /// suggestion is accepted here directly; clicks on any other item are left to normal
        /// selection.
        /// </summary>
        private void cmbItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ComboBoxItem clickedItem = sender as ComboBoxItem;
            ComboBox owner = ItemsControl.ItemsControlFromItemContainer(clickedItem) as ComboBox;
            if (clickedItem.DataContext == owner.SelectedItem)
            {
                SidebarSubItemTagSuggestionViewModel itemData = clickedItem.DataContext as SidebarSubItemTagSuggestionViewModel;
                // Assigning the same item again leaves the selection as it was before the
                // suggestion is accepted.
                owner.SelectedItem = clickedItem.DataContext;
                itemData?.AcceptCurrentSuggestion();
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only a left-button release on an element whose data context is a document tag suggestion
        /// accepts it and advances; other buttons and other data contexts are ignored.
        /// </summary>
        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is DocTagSuggestionViewModel suggestion && e.ChangedButton == MouseButton.Left)
            {
                suggestion.AcceptAndMoveNext();
                // Marking the event handled stops the same mouse-up from also reaching parent
                // elements.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets the view model's hover flag so the markup can style the suggestion; the matching
        /// leave handler clears it.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            if (dataContext != null && dataContext is DocTagSuggestionViewModel)
            {
                ((DocTagSuggestionViewModel)dataContext).IsHovered = true;
            }
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            if (dataContext != null && dataContext is DocTagSuggestionViewModel)
            {
                ((DocTagSuggestionViewModel)dataContext).IsHovered = false;
            }
        }
    }
}
