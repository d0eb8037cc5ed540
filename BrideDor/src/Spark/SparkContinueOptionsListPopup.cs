/*
 * A popup that hosts the options list at the caret and passes the list's item clicks out to its
 * owner. An IsOpen metadata override registers it with a light-dismiss manager and a host
 * HidingPopup event only while it is open, and raises IsOpenChanged for the owner. Open converts
 * the caret's screen rect into highlight-window coordinates, using a separate DPI conversion for
 * Office hosts not on system DPI. It closes on a list close request, on light dismiss, or on a
 * host hide request, except a position-change hide where the caret has not moved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using BrideDor.Utils;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using PRITENO.UI;

namespace BrideDor.Spark;

public class SparkContinueOptionsListPopup : Popup
{
    private readonly IAnalysisContext _analysisContext;
    private readonly Window _highlightWindow;
    private readonly Func<Task<Rect>> _getCaretPosition;

    private readonly SparkOptionsList _control;
    private readonly ILightDismissManager _lightDismissManager;

    /// <summary>
    /// Hooks IsOpen changes for this type only, so every open or close, however triggered, goes
    /// through OnIsOpenChanged.
    /// </summary>
    static SparkContinueOptionsListPopup()
    {
        IsOpenProperty.OverrideMetadata(typeof(SparkContinueOptionsListPopup),
            new FrameworkPropertyMetadata((d, e) =>
                ((SparkContinueOptionsListPopup)d).OnIsOpenChanged(e)));
    }

    public SparkContinueOptionsListPopup(IAnalysisContext analysisContext, Window highlightWindow, Func<Task<Rect>> getCaretPosition)
    {
        _analysisContext = analysisContext ?? throw new ArgumentNullException(nameof(analysisContext));
        _highlightWindow = highlightWindow ?? throw new ArgumentNullException(nameof(highlightWindow));
        _getCaretPosition = getCaretPosition ?? throw new ArgumentNullException(nameof(getCaretPosition));

        // MvvmLight creates a fresh instance here rather than the cached one, so each popup has
        // its own light-dismiss registration.
        _lightDismissManager = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstanceWithoutCaching<ILightDismissManager>();
        _lightDismissManager.LightDismiss += OnLightDismiss;

        App.EnsureApp();
        // ContinueLegacy mode lists only the continue group.
        _control = new SparkOptionsList(new SparkOptionsListViewModel(SparksOptionsListMode.ContinueLegacy));
        _control.ItemClick += OnItemClick;
        _control.RequestClose += OnRequestClose;

        Child = CreateChild();
        // Lets the shadow border's rounded, transparent edges render.
        AllowsTransparency = true;
        // The list drops below PlacementRectangle, which is given in the highlight window's
        // coordinates.
        Placement = PlacementMode.Bottom;
        PlacementTarget = _highlightWindow;
    }

    public event EventHandler<DependencyPropertyChangedEventArgs> IsOpenChanged;
    public event EventHandler<SparkOptionsListItemClickEventArgs> ItemClick;

    public void Open(Rect caretPos)
    {
        // Office windows not on system DPI use the extended conversion; every other case uses the
        // plain screen-to-window one.
        if (PwaConfig.IsOffice && DpiHelper.UsingSystemDpi(_analysisContext.Window.GetHwnd()) == false)
        {
            PlacementRectangle = DpiHelper.RectFromScreenEx(_highlightWindow, caretPos);
            // ensure position is updated before opening
            IsOpen = true;
        }
        else
        {
            PlacementRectangle = DpiHelper.RectFromScreen(_highlightWindow, caretPos);
            // ensure position is updated before opening
            IsOpen = true;
        }
    }

    public void Close()
    {
        IsOpen = false;
    }

    private UIElement CreateChild()
    {
        var border = new ClippingBorder
        {
            Child = _control
        };
        border.SetResourceReference(Border.CornerRadiusProperty, "pwa-border-radius-l");

        var shadowBorder = new ShadowBorder
        {
            Shadow = Shadow.Layer3,
            AutoMargin = true,
            UseLayoutRounding = true,
            Child = border
        };
        shadowBorder.SetResourceReference(Border.BackgroundProperty, "background");
        shadowBorder.SetResourceReference(Border.CornerRadiusProperty, "pwa-border-radius-l");
        return shadowBorder;
    }

    /// <summary>
    /// Outside clicks and host hide requests act on the popup only while it is open, because both
    /// hooks are removed on close.
    /// </summary>
    private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            _lightDismissManager.RegisterElement(Child);
            _analysisContext.Interactions.HidingPopup += OnHidingPopup;
        }
        else
        {
            _lightDismissManager.UnregisterElement();
            _analysisContext.Interactions.HidingPopup -= OnHidingPopup;
        }

        IsOpenChanged?.Invoke(this, e);
    }

    private async void OnHidingPopup(object sender, HidePopupEventArgs e)
    {
        // In the Windows app, a position-change hide is ignored if the recomputed caret rect
        // equals the current placement. Any other reason, or a moved caret, closes the popup.
        if (e.Reason == HidePopupReason.PositionMaybeChanged && PwaConfig.IsWindowsApp)
        {
            // It might close due to position change. Just recheck the position.
            Rect position = await SynchronizationContextHelper.WithUIContext(_getCaretPosition());
            Rect rect = DpiHelper.RectFromScreen(_highlightWindow, position);
            if (rect == PlacementRectangle)
            {
                return;
            }
        }

        Close();
    }

    private void OnItemClick(object sender, SparkOptionsListItemClickEventArgs e)
    {
        ItemClick?.Invoke(this, e);
    }

    private void OnRequestClose(object sender, EventArgs e)
    {
        Close();
    }

    private void OnLightDismiss(object sender, LightDismissEventArgs e)
    {
        Close();
    }
}
