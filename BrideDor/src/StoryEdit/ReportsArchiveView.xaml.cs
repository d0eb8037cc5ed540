/*
 * Code-behind for the reports archive list. It hands the view model's items and state to the XAML,
 * and forwards header, item and menu clicks to the host as events. It drives inline renaming
 * through the name textbox's visibility, focus, Enter/Escape keys and clicks outside it. While the
 * view is actually visible, it claims every NotificationReceived from the notification service, so
 * new reports are marked notified rather than announced. It also asks the service to mark the
 * existing ones notified.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using PRITENO.UI;
using BrideDor.Views.Controls;
using TelroRia.SDK.Model;

namespace BrideDor.StoryEdit
{
    public partial class ReportsArchiveView : UserControl, IDisposable
    {
        /// <summary>
        /// The shared service instance; this view subscribes only while visible.
        /// </summary>
        private readonly ReportNotificationService _reportNotificationService = ReportNotificationService.Instance;

        public event EventHandler DragMoveRequested;
        public ReportsArchiveViewModel VM { get; }
        public bool ShowBackButton
        {
            get { return Header.ShowBackButton; }
            set { Header.ShowBackButton = value; }
        }
        public bool ShowCloseButton
        {
            get { return Header.ShowCloseButton; }
            set { Header.ShowCloseButton = value; }
        }

        public event EventHandler BackRequested;
        public event EventHandler CloseRequested;
        public event EventHandler<ReportHistoryItemInfo> OpenReportRequested;
        public event EventHandler RunCritiqueRequested;

        public ReportsArchiveView()
        {
            InitializeComponent();

            VM = new ReportsArchiveViewModel();
            VM.PropertyChanged += VM_PropertyChanged;

            LayoutRoot.DataContext = VM;

            // Passes the view model's item collection to the CollectionContainer declared in XAML.
            CollectionContainer.Collection = VM.Items;

            IsVisibleChanged += OnIsVisibleChanged;

            // Sets the visual state from the view model's initial State, before any
            // PropertyChanged arrives.
            UpdateVisualState();
        }

        public void Dispose()
        {
            VM.Cleanup();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Reacts to this control's own Visibility setting, unlike OnIsVisibleChanged, which
            // also follows ancestors being hidden. OnOpen/OnClose track the local setting;
            // auto-refresh and notification claiming track real visibility.
            if (e.Property == VisibilityProperty)
            {
                if (Visibility == Visibility.Visible)
                {
                    VM.OnOpen();
                }
                else
                {
                    VM.OnClose();
                }
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VM.AutoRefresh = IsVisible;
            if (IsVisible)
            {
                // While subscribed, the service marks incoming notifications notified and clears
                // its list, instead of storing them and raising ReportReady.
                _reportNotificationService.NotificationReceived += ReportNotificationService_NotificationReceived;
                // Not awaited; MarkAllAsNotifiedAsync drops overlapping calls itself.
                _reportNotificationService.MarkAllAsNotifiedAsync();

                UpdateVisualState();
            }
            else
            {
                _reportNotificationService.NotificationReceived -= ReportNotificationService_NotificationReceived;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // While an item is being renamed, a click outside any TextBox commits the rename. The
            // click is swallowed so it doesn't also act on the element under the pointer.
            var renamingItem = VM.GetRenamingItem();
            if (renamingItem != null)
            {
                if ((e.OriginalSource as FrameworkElement)?.
                    FindAscendant<TextBox>() is null)
                {
                    e.Handled = true;
                    VM.CommitRenameAsync(renamingItem);
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VM.State))
            {
                UpdateVisualState();
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMoveRequested?.Invoke(this, EventArgs.Empty);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            BackRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void RunCritiqueButton_Click(object sender, RoutedEventArgs e)
        {
            VM.TrackUIAction("Try Critique Report");

            RunCritiqueRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            var item = GetItem(sender);
            // Only items in the Ready status can be opened; clicks on other items do nothing.
            if (item != null && item.Status == ReportHistoryItemStatus.Ready)
            {
                OpenReportRequested?.Invoke(this, new ReportHistoryItemInfo(item.BlobName, item.ReportName, item.IsViewed, item.Model.IsUserNotified));
            }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            VM.TrackUIAction("Trigger Report Archive Item Menu");

            // The menu is anchored to the element stored in the button's Tag, not to the button
            // itself.
            var button = (ButtonBase)sender;
            var item = GetItem(button);
            if (item != null)
            {
                // Marked handled so the click doesn't bubble further up the tree.
                e.Handled = true;
                ActionList actionList = new ActionList
                {
                    PlacementTarget = (UIElement)button.Tag,
                    Placement = PlacementMode.Bottom,
                    IsLightDismissEnabled = true,
                };
                // Each entry passes the item as its command parameter and is enabled from the
                // item's own CanRename/CanDelete.
                actionList.Items.Add(new ActionListItem
                {
                    Header = "Rename",
                    Command = VM.RenameItemCommand,
                    CommandParameter = item,
                    IsEnabled = item.CanRename,
                });
                actionList.Items.Add(new ActionListItem
                {
                    Header = "Delete",
                    Command = VM.DeleteItemCommand,
                    CommandParameter = item,
                    IsEnabled = item.CanDelete,
                });
                actionList.IsOpen = true;
            }
        }

        private void NameTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The textbox becomes visible when a rename starts. Activating the window and
            // selecting all text lets the user type a new name straight away.
            if ((bool)e.NewValue)
            {
                Window.GetWindow(this)?.Activate();
                textBox.Focus();
                textBox.SelectAll();
            }
            else
            {
                // Hiding the textbox by other means cancels the rename for its item.
                var item = GetItem(textBox);
                if (item != null)
                {
                    VM.CancelRename(item);
                }
            }
        }

        private void NameTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var item = GetItem(sender);
            // Checks IsRenaming so losing focus doesn't commit an item that is no longer in rename
            // mode.
            if (item != null && item.IsRenaming)
            {
                VM.CommitRenameAsync(item);
            }
        }

        private void UpdateVisualState()
        {
            VisualState state;
            // Maps each view-model state to a named visual state in XAML; any unmapped value
            // throws instead of leaving the view unchanged.
            switch (VM.State)
            {
                case ReportsArchiveViewState.Loading:
                    state = Loading;
                    break;
                case ReportsArchiveViewState.Empty:
                    state = Empty;
                    break;
                case ReportsArchiveViewState.Error:
                    state = Error;
                    break;
                case ReportsArchiveViewState.Rest:
                    state = Rest;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The final argument turns off transition animations.
            VisualStateManager.GoToElementState(this, state.Name, false);
        }

        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (GetItem(sender) is { } item)
                    {
                        VM.CommitRenameAsync(item);
                    }
                    break;

                case Key.Escape:
                    if (GetItem(sender) is { } item2)
                    {
                        VM.CancelRename(item2);
                    }
                    break;
            }
        }

        private void ReportNotificationService_NotificationReceived(object sender, System.ComponentModel.HandledEventArgs e)
        {
            // Claiming every notification while visible tells the service the user is already
            // looking at the list.
            e.Handled = true;
        }

        /// <summary>
        /// Finds the item view model through the DataContext of any element in an item template
        /// (button, textbox, row); returns null for anything else.
        /// </summary>
        private static ReportHistoryItemViewModel GetItem(object element)
        {
            return (element as FrameworkElement)?.DataContext as ReportHistoryItemViewModel;
        }
    }
}
