/*
 * Code-behind for the options list. It binds to a view model, resets selection and scroll whenever
 * the list becomes visible or the mode changes, and turns item clicks and Escape into ItemClick
 * and RequestClose. A click is recorded as a usage event tagged with the item's kind and template
 * name, passed on, and then followed by a close request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideDor.Rephrase;
using PRITENOOfficeMonitor;

namespace BrideDor.Spark;

public partial class SparkOptionsList
{
    /// <summary>
    /// The parameterless form shows the full list, with both the edit and continue groups.
    /// </summary>
    public SparkOptionsList() : this(new SparkOptionsListViewModel(SparksOptionsListMode.Full))
    {
    }

    public SparkOptionsList(SparkOptionsListViewModel viewModel)
    {
        // Runs first so ActionList exists before any mode change calls ResetViewState.
        InitializeComponent();

        ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        DataContext = ViewModel;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    public SparkOptionsListViewModel ViewModel { get; }

    public event EventHandler<SparkOptionsListItemClickEventArgs> ItemClick;

    public event EventHandler RequestClose;

    /// <summary>
    /// Escape asks the owner to close and is marked handled.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            RaiseRequestClose();
            e.Handled = true;
        }

        base.OnKeyDown(e);
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Runs on every show, so a reopened list has no stale selection or scroll offset.
        if ((bool)e.NewValue)
        {
            ResetViewState();
        }
    }

    private void ActionList_ItemClick(object sender, ItemClickEventArgs e)
    {
        var item = (ActionListActionItem)e.ClickedItem;
        // Continue items are tagged as continue-rephrase, and every other kind as rephrase.
        FeatureName clickedFromFeature = item.Kind == ActionItemKind.Continue
            ? FeatureName.ContinueRephrase
            : FeatureName.Rephrase;
        AppInsights.TrackEvent(
            ProductMetricsType.Usage,
            "Spark: Selected",
            ProductMetricsLocation.SJUT,
            clickedFromFeature,
            new()
            {
                ["templateName"] = item.TemplateName
            });
        ItemClick?.Invoke(this, new SparkOptionsListItemClickEventArgs(item));
        RaiseRequestClose();
    }

    private void RaiseRequestClose()
    {
        RequestClose?.Invoke(this, EventArgs.Empty);
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SparkOptionsListViewModel.Mode))
        {
            ResetViewState();
        }
    }

    private void ResetViewState()
    {
        // Deselect the previously selected item.
        ActionList.SelectedItem = null;

        // Scroll to the top.
        var scrollViewer =
            PRITENO.UI.VisualTree.FindDescendant<ScrollViewer>(ActionList);
        scrollViewer?.ScrollToTop();
    }
}
