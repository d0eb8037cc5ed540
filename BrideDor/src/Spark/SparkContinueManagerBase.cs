/*
 * Decides when to show a small continue button near the caret, and drives the flow from that
 * button or a shortcut to an options list and then to a template popup. Subclasses report typing
 * through QueueShowButtonCheck, which restarts a two-second timer. When the timer fires, the
 * subclass's UpdateButtonVisibility runs, and the base class supplies ShouldNotShowButton,
 * ShouldShowButtonForText and SetButtonVisibility for it to use. A click or OnHotKey opens a
 * SparkContinueOptionsListPopup at the caret. Picking an item reads and reduces the user's text on
 * the text task runner, then opens a SmartTemplatePopup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using BrideDor.Rephrase;
using BrideDor.SmartTemplate;
using BrideDor.Utils;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.SmartTemplate;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;

namespace BrideDor.Spark;

public abstract class SparkContinueManagerBase : IDisposable
{
    /// <summary>
    /// Debounce timer: each QueueShowButtonCheck restarts it, so the check runs only after two
    /// seconds with no further reports. It ticks on the shared TaskRunner dispatcher at Background
    /// priority.
    /// </summary>
    private readonly DispatcherTimer _showTimer;
    /// <summary>
    /// Created by EnsureButton the first time the button must show, reused afterwards, and closed
    /// in DisposeCore.
    /// </summary>
    private SparkContinueButtonWindow _continueButtonWindow;
    /// <summary>
    /// Follows the options popup's IsOpen through its IsOpenChanged handler, and also stops a
    /// second list opening over the first.
    /// </summary>
    private bool _isOptionsPopupOpen;
    /// <summary>
    /// Set only once a template popup has actually opened, and cleared when that same popup closes.
    /// </summary>
    private SmartTemplatePopup _smartTemplatePopup;

    public SparkContinueManagerBase(IAnalysisContext analysisContext, Window highlightWindow)
    {
        AnalysisContext = analysisContext ?? throw new ArgumentNullException(nameof(analysisContext));
        HighlightWindow = highlightWindow ?? throw new ArgumentNullException(nameof(highlightWindow));

        _showTimer = new DispatcherTimer(
            DispatcherPriority.Background,
            TaskRunner.Instance.Dispatcher) {
            Interval = TimeSpan.FromSeconds(2)
        };
        _showTimer.Tick += OnShowTimerTick;
    }

    public static event EventHandler IsFeatureEnabledChanged;

    /// <summary>
    /// Needs both the per-user feature toggle and the user's Sparks setting; if either is off, the
    /// feature is off.
    /// </summary>
    public static bool IsFeatureEnabled => UserHasFeature && PwaSettings.Instance.SparksOn;

    public static bool UserHasFeature =>
        FeatureToggleManager.Instance.IsFeatureEnabled("ExtendedRephrasingOnDemand");

    public bool IsDisposed { get; private set; }
    protected IAnalysisContext AnalysisContext { get; }
    protected Window HighlightWindow { get; }
    /// <summary>
    /// False when the button window has never been created.
    /// </summary>
    protected bool IsButtonVisible => _continueButtonWindow?.IsVisible ?? false;

    /// <summary>
    /// Later calls return at once. IsDisposed is set in finally, so a throwing DisposeCore still
    /// marks the object disposed and is not run again.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }

        try
        {
            DisposeCore();
        }
        finally
        {
            IsDisposed = true;
        }
    }

    protected abstract bool ShouldShowButton();
    protected abstract void UpdateButtonVisibility();
    protected abstract string GetUserTextCore();

    protected virtual void DisposeCore()
    {
        _showTimer.Stop();

        _continueButtonWindow?.Close();
    }

    /// <summary>
    /// Showing creates the button on first use. Hiding never creates it, so hiding before any show
    /// does nothing.
    /// </summary>
    protected void SetButtonVisibility(bool visible)
    {
        if (visible)
        {
            EnsureButton();
            _continueButtonWindow.SetVisible(true);
        }
        else
        {
            _continueButtonWindow?.SetVisible(false);
        }
    }

    private void EnsureButton()
    {
        if (_continueButtonWindow is null)
        {
            // The window gets caret callbacks rather than a fixed position, so it can ask for the
            // current caret rect and visibility itself.
            _continueButtonWindow = new SparkContinueButtonWindow(
                AnalysisContext.Window,
                HighlightWindow,
                GetCaretPosition,
                IsCaretVisible);
            _continueButtonWindow.ButtonClick += OnContinueButtonClick;
        }
    }

    /// <summary>
    /// True while either popup is up, so the button does not sit over the options list or a
    /// suggestion.
    /// </summary>
    protected bool ShouldNotShowButton()
    {
        return _isOptionsPopupOpen || _smartTemplatePopup is not null;
    }

    /// <summary>
    /// True only for non-blank text whose last character, after trailing line breaks are trimmed,
    /// is not a word character. For example, "Hello world." ends in '.', so it gives true, while
    /// "Hello\r\n" trims to "Hello" and gives false.
    /// </summary>
    protected bool ShouldShowButtonForText(string text)
    {
        if (!StringEx.IsNullOrWhiteSpaceEx(text))
        {
            text = text.TrimEnd('\r', '\n');
            if (!Regex.IsMatch(text.Substring(text.Length - 1), "\\w"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stop then Start resets the interval, so rapid calls keep pushing the tick back instead of
    /// stacking checks.
    /// </summary>
    protected void QueueShowButtonCheck()
    {
        _showTimer.Stop();
        _showTimer.Start();
    }

    private void OnShowTimerTick(object sender, EventArgs e)
    {
        // The timer stops itself, so the check runs once per burst of input.
        _showTimer.Stop();
        if (IsDisposed)
        {
            return;
        }

        UpdateButtonVisibility();
    }

    /// <summary>
    /// ShouldShowButton runs on the text task runner, then execution resumes on the UI context. The
    /// list opens and the shortcut use is recorded only if it returned true.
    /// </summary>
    protected async void OnHotKey()
    {
        bool shouldShowOptions = await SynchronizationContextHelper.WithUIContext(
            AnalysisContext.TextTaskRunner.InvokeAsync(
                ShouldShowButton,
                default));

        if (shouldShowOptions)
        {
            _ = ShowOptionsList();
            AppInsights.TrackEvent(
                ProductMetricsType.Usage,
                "Spark: Opened by Shortcut",
                ProductMetricsLocation.SJUT,
                FeatureName.ContinueRephrase);
        }
    }

    private async Task ShowOptionsList()
    {
        // Returns early while a list is already open, so repeated shortcuts or clicks don't stack
        // popups.
        if (_isOptionsPopupOpen)
        {
            return;
        }

        _isOptionsPopupOpen = true;
        Rect caretPos;
        try
        {
            caretPos = await SynchronizationContextHelper.WithUIContext(GetCaretPosition());
        }
        catch
        {
            _isOptionsPopupOpen = false;
            throw;
        }
        var popup = new SparkContinueOptionsListPopup(AnalysisContext, HighlightWindow, GetCaretPosition);
        popup.IsOpenChanged += (sender, e) =>
        {
            _isOptionsPopupOpen = (bool)e.NewValue;
            // In the Windows app, closing reruns the check at ContextIdle on the text runner and
            // then on the shared TaskRunner, after pending higher-priority work there.
            if (!(bool)e.NewValue && PwaConfig.IsWindowsApp)
            {
                AnalysisContext.TextTaskRunner.Dispatcher.BeginInvoke(
                    (Action)(() => MelmeFen.Utils.TaskRunner.Instance.BeginInvoke(UpdateButtonVisibility)),
                    DispatcherPriority.ContextIdle);
            }
            else
            {
                UpdateButtonVisibility();
            }
        };
        popup.ItemClick += OnOptionsListItemClick;

        popup.Open(caretPos);
    }

    protected Task<Rect> GetCaretPosition()
    {
        return AnalysisContext.TextTaskRunner.InvokeAsync(() => AnalysisContext.Window.GetCaretPosition().ToRect());
    }

    /// <summary>
    /// Maps the caret's screen corners into overlay coordinates and needs the whole caret box
    /// inside the overlay's render area; an empty rect counts as not visible.
    /// </summary>
    private async Task<bool> IsCaretVisible()
    {
        Rect caretPosition = await SynchronizationContextHelper.WithUIContext(GetCaretPosition());
        if (caretPosition.IsEmpty)
        {
            return false;
        }

        // For example, a caret at (10,10) to (12,30) in an 800x600 overlay is visible, but one
        // that runs past the bottom edge is not.
        Rect caretRect = new(HighlightWindow.PointFromScreen(caretPosition.TopLeft),
            HighlightWindow.PointFromScreen(caretPosition.BottomRight));
        Rect overlayRect = new(HighlightWindow.RenderSize);
        return overlayRect.Contains(caretRect);
    }

    private void OnContinueButtonClick(object sender, EventArgs e)
    {
        ShowOptionsList();
        AppInsights.TrackEvent(
            ProductMetricsType.Usage,
            "Spark: Opened by Click",
            ProductMetricsLocation.SJUT,
            FeatureName.ContinueRephrase);
    }

    private async void OnOptionsListItemClick(object sender, SparkOptionsListItemClickEventArgs e)
    {
        // Closes the previous suggestion popup, if any, before the new one is built.
        _smartTemplatePopup?.Close();

        var parameters = new Dictionary<string, string>();
        string userText = await SynchronizationContextHelper.WithUIContext(
            AnalysisContext.TextTaskRunner.InvokeAsync(GetUserText));
        // The chosen template receives the reduced user text under the "Text" key.
        parameters.Add("Text", userText);
        var popup = new SmartTemplatePopup(AnalysisContext, HighlightWindow,
            new SmartTemplateOptions(e.Item.TemplateName, parameters,
                SmartTemplateHelper.GetPopupTitle(FeatureName.ContinueRephrase, e.Item.Name),
                FeatureName.ContinueRephrase));
        // The field is set on Opened rather than at construction, so the button hides only while a
        // suggestion is actually showing.
        popup.Opened += (_, _) =>
        {
            _smartTemplatePopup = popup;
            UpdateButtonVisibility();
        };
        popup.Closed += (_, _) =>
        {
            // Ignores a Closed event from a popup that has been replaced, or one that arrives
            // after disposal. The recheck is skipped while the debounce timer runs, because its
            // tick will do it.
            if (_smartTemplatePopup == popup && !IsDisposed)
            {
                _smartTemplatePopup = null;
                if (!_showTimer.IsEnabled)
                {
                    UpdateButtonVisibility();
                }
            }
        };
        // The sender is the options list that raised ItemClick, so the suggestion opens where the
        // list was placed.
        var optionLists = (SparkContinueOptionsListPopup)sender;
        popup.Open(optionLists.PlacementRectangle);
    }

    private string GetUserText()
    {
        string text = GetUserTextCore();
        return SmartTemplateHelper.ReduceUserText(text);
    }
}
