/*
 * A chromeless modal window with a header, a body, a close button and optional primary and
 * secondary buttons, all laid out by its default style. Primary and secondary button visibility
 * are read-only properties derived from the button text and recomputed when the text changes and
 * when a template is applied. In OnApplyTemplate, the parts named HeaderElement, CloseButton and
 * PrimaryButton are found and wired to drag, close and accept, and their click events let
 * subscribers cancel. ShowDialog supplies a native owner from a container-resolved provider when
 * none is set, then OnSourceInitialized centers on a placement target or owner. String content is
 * rendered through a shared TextBlock template via coercion.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Ioc;
using PRITENO.UI;
using BrideDor.ExtensionMethods;
using BrideDor.Utils;

namespace BrideDor.Views.Controls;

public class ContentDialog : Window
{
    /// <summary>
    /// Built once in the static constructor and sealed, so every instance can reuse it;
    /// CoerceContentTemplate returns it only when Content is a string and no template was set.
    /// </summary>
    private static readonly DataTemplate _stringTemplate;

    /// <summary>
    /// Created over this window in the constructor; OwnerHandle reads and writes its Owner, which
    /// lets a native window handle own the dialog when no WPF Owner is set.
    /// </summary>
    private readonly WindowInteropHelper _interopHelper;

    /// <summary>
    /// Resolved from the default SimpleIoc container in the constructor; ShowDialog asks it for a
    /// fallback owner handle.
    /// </summary>
    private readonly IDialogOwnerProvider _dialogOwnerProvider;

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(name: nameof(CornerRadius), propertyType: typeof(CornerRadius), ownerType: typeof(ContentDialog));
    public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(name: nameof(Size), propertyType: typeof(DialogSize), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: DialogSize.Medium));

    public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register(name: nameof(TopContent), propertyType: typeof(object), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty BottomContentProperty = DependencyProperty.Register(name: nameof(BottomContent), propertyType: typeof(object), ownerType: typeof(ContentDialog));

    /// <summary>
    /// The default is empty text, and the visibility property defaults to Collapsed, so the two
    /// agree even though the change callback never fires for an unchanged default.
    /// </summary>
    public static readonly DependencyProperty PrimaryButtonTextProperty = DependencyProperty.Register(name: nameof(PrimaryButtonText), propertyType: typeof(string), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: string.Empty, propertyChangedCallback: OnPrimaryButtonTextChanged));
    public static readonly DependencyProperty PrimaryButtonCommandProperty = DependencyProperty.Register(name: nameof(PrimaryButtonCommand), propertyType: typeof(ICommand), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty PrimaryButtonStyleProperty = DependencyProperty.Register(name: nameof(PrimaryButtonStyle), propertyType: typeof(Style), ownerType: typeof(ContentDialog), typeMetadata: null);
    /// <summary>
    /// The key stays private so only UpdatePrimaryButtonVisibility can write the value; templates
    /// read it through the public PrimaryButtonVisibilityProperty.
    /// </summary>
    private static readonly DependencyPropertyKey PrimaryButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(name: nameof(PrimaryButtonVisibility), propertyType: typeof(Visibility), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: Visibility.Collapsed));
    public static readonly DependencyProperty PrimaryButtonVisibilityProperty = PrimaryButtonVisibilityPropertyKey.DependencyProperty;

    public static readonly DependencyProperty SecondaryButtonTextProperty = DependencyProperty.Register(name: nameof(SecondaryButtonText), propertyType: typeof(string), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: string.Empty, propertyChangedCallback: OnSecondaryButtonTextChanged));
    public static readonly DependencyProperty SecondaryButtonCommandProperty = DependencyProperty.Register(name: nameof(SecondaryButtonCommand), propertyType: typeof(ICommand), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty SecondaryButtonStyleProperty = DependencyProperty.Register(name: nameof(SecondaryButtonStyle), propertyType: typeof(Style), ownerType: typeof(ContentDialog), typeMetadata: null);
    private static readonly DependencyPropertyKey SecondaryButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(name: nameof(SecondaryButtonVisibility), propertyType: typeof(Visibility), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: Visibility.Collapsed));
    public static readonly DependencyProperty SecondaryButtonVisibilityProperty = SecondaryButtonVisibilityPropertyKey.DependencyProperty;

    public static readonly DependencyProperty CloseButtonCommandProperty = DependencyProperty.Register(name: nameof(CloseButtonCommand), propertyType: typeof(ICommand), ownerType: typeof(ContentDialog), typeMetadata: null);
    /// <summary>
    /// Unlike the primary and secondary buttons, close-button visibility is set directly rather
    /// than derived from text, and it starts Visible.
    /// </summary>
    public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register(name: nameof(CloseButtonVisibility), propertyType: typeof(Visibility), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: Visibility.Visible));

    public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register(name: nameof(ContentWidth), propertyType: typeof(double), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty MinContentHeightProperty = DependencyProperty.Register(name: nameof(MinContentHeight), propertyType: typeof(double), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register(name: nameof(HeaderMargin), propertyType: typeof(Thickness), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty TitleMarginProperty = DependencyProperty.Register(name: nameof(TitleMargin), propertyType: typeof(Thickness), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty ContentMarginProperty = DependencyProperty.Register(name: nameof(ContentMargin), propertyType: typeof(Thickness), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty FooterMarginProperty = DependencyProperty.Register(name: nameof(FooterMargin), propertyType: typeof(Thickness), ownerType: typeof(ContentDialog), typeMetadata: null);
    public static readonly DependencyProperty ButtonSizeProperty = DependencyProperty.Register(name: nameof(ButtonSize), propertyType: typeof(ButtonSize), ownerType: typeof(ContentDialog), typeMetadata: new PropertyMetadata(defaultValue: ButtonSize.Small));

    public static readonly DependencyProperty TitleStyleProperty = DependencyProperty.Register(name: nameof(TitleStyle), propertyType: typeof(Style), ownerType: typeof(ContentDialog), typeMetadata: null);

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(dp: CornerRadiusProperty);
        set => SetValue(dp: CornerRadiusProperty, value: value);
    }

    public DialogSize Size
    {
        get => (DialogSize)GetValue(dp: SizeProperty);
        set => SetValue(dp: SizeProperty, value: value);
    }

    public object TopContent
    {
        get => GetValue(dp: TopContentProperty);
        set => SetValue(dp: TopContentProperty, value: value);
    }

    public object BottomContent
    {
        get => GetValue(dp: BottomContentProperty);
        set => SetValue(dp: BottomContentProperty, value: value);
    }

    public string PrimaryButtonText
    {
        get => (string)GetValue(dp: PrimaryButtonTextProperty);
        set => SetValue(dp: PrimaryButtonTextProperty, value: value);
    }

    /// <summary>
    /// Static property callbacks only receive the DependencyObject, so this casts it and forwards
    /// to the instance overload.
    /// </summary>
    private static void OnPrimaryButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ContentDialog)d).OnPrimaryButtonTextChanged(oldPrimaryButtonText: (string)e.OldValue, newPrimaryButtonText: (string)e.NewValue);
    }

    private void OnPrimaryButtonTextChanged(string oldPrimaryButtonText, string newPrimaryButtonText)
    {
        UpdatePrimaryButtonVisibility();
    }

    public ICommand PrimaryButtonCommand
    {
        get => (ICommand)GetValue(dp: PrimaryButtonCommandProperty);
        set => SetValue(dp: PrimaryButtonCommandProperty, value: value);
    }

    public Style PrimaryButtonStyle
    {
        get => (Style)GetValue(dp: PrimaryButtonStyleProperty);
        set => SetValue(dp: PrimaryButtonStyleProperty, value: value);
    }

    public Visibility PrimaryButtonVisibility
    {
        get => (Visibility)GetValue(dp: PrimaryButtonVisibilityProperty);
        private set => SetValue(key: PrimaryButtonVisibilityPropertyKey, value: value);
    }

    /// <summary>
    /// For example, "OK" gives Visible, while null or "" gives Collapsed; OnApplyTemplate calls
    /// this too, alongside the change callback.
    /// </summary>
    private void UpdatePrimaryButtonVisibility()
    {
        PrimaryButtonVisibility = string.IsNullOrEmpty(value: PrimaryButtonText) ? Visibility.Collapsed : Visibility.Visible;
    }

    public string SecondaryButtonText
    {
        get => (string)GetValue(dp: SecondaryButtonTextProperty);
        set => SetValue(dp: SecondaryButtonTextProperty, value: value);
    }

    private static void OnSecondaryButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ContentDialog)d).OnSecondaryButtonTextChanged(oldSecondaryButtonText: (string)e.OldValue, newSecondaryButtonText: (string)e.NewValue);
    }

    private void OnSecondaryButtonTextChanged(string oldSecondaryButtonText, string newSecondaryButtonText)
    {
        UpdateSecondaryButtonVisibility();
    }

    public ICommand SecondaryButtonCommand
    {
        get => (ICommand)GetValue(dp: SecondaryButtonCommandProperty);
        set => SetValue(dp: SecondaryButtonCommandProperty, value: value);
    }

    public Style SecondaryButtonStyle
    {
        get => (Style)GetValue(dp: SecondaryButtonStyleProperty);
        set => SetValue(dp: SecondaryButtonStyleProperty, value: value);
    }

    public Visibility SecondaryButtonVisibility
    {
        get => (Visibility)GetValue(dp: SecondaryButtonVisibilityProperty);
        private set => SetValue(key: SecondaryButtonVisibilityPropertyKey, value: value);
    }

    private void UpdateSecondaryButtonVisibility()
    {
        SecondaryButtonVisibility = string.IsNullOrEmpty(value: SecondaryButtonText) ? Visibility.Collapsed : Visibility.Visible;
    }

    public ICommand CloseButtonCommand
    {
        get => (ICommand)GetValue(dp: CloseButtonCommandProperty);
        set => SetValue(dp: CloseButtonCommandProperty, value: value);
    }

    public Visibility CloseButtonVisibility
    {
        get => (Visibility)GetValue(dp: CloseButtonVisibilityProperty);
        set => SetValue(dp: CloseButtonVisibilityProperty, value: value);
    }

    public double ContentWidth
    {
        get => (double)GetValue(dp: ContentWidthProperty);
        set => SetValue(dp: ContentWidthProperty, value: value);
    }

    public double MinContentHeight
    {
        get => (double)GetValue(dp: MinContentHeightProperty);
        set => SetValue(dp: MinContentHeightProperty, value: value);
    }

    public Thickness HeaderMargin
    {
        get => (Thickness)GetValue(dp: HeaderMarginProperty);
        set => SetValue(dp: HeaderMarginProperty, value: value);
    }

    public Thickness TitleMargin
    {
        get => (Thickness)GetValue(dp: TitleMarginProperty);
        set => SetValue(dp: TitleMarginProperty, value: value);
    }

    public Thickness ContentMargin
    {
        get => (Thickness)GetValue(dp: ContentMarginProperty);
        set => SetValue(dp: ContentMarginProperty, value: value);
    }

    public Thickness FooterMargin
    {
        get => (Thickness)GetValue(dp: FooterMarginProperty);
        set => SetValue(dp: FooterMarginProperty, value: value);
    }

    public ButtonSize ButtonSize
    {
        get => (ButtonSize)GetValue(dp: ButtonSizeProperty);
        set => SetValue(dp: ButtonSizeProperty, value: value);
    }

    public Style TitleStyle
    {
        get => (Style)GetValue(dp: TitleStyleProperty);
        set => SetValue(dp: TitleStyleProperty, value: value);
    }

    /// <summary>
    /// A nonzero value counts as an owner in HasOwner, just as a WPF Owner does, and it steers the
    /// startup location in ShowDialog.
    /// </summary>
    public IntPtr OwnerHandle
    {
        get => _interopHelper.Owner;
        set => _interopHelper.Owner = value;
    }

    /// <summary>
    /// When nonzero, OnSourceInitialized centers on this handle and skips owner centering, so it
    /// takes precedence over the owner.
    /// </summary>
    public IntPtr PlacementTargetHandle
    {
        get;
        set;
    }

    /// <summary>
    /// When true, Activate is called from OnContentRendered after the first render.
    /// </summary>
    public bool BringToForeground
    {
        get;
        set;
    }

    /// <summary>
    /// The template parts are cached so that OnApplyTemplate can detach handlers from the previous
    /// template's elements before it attaches them to the new ones.
    /// </summary>
    private FrameworkElement HeaderElement
    {
        get;
        set;
    }

    private ButtonBase CloseButton
    {
        get;
        set;
    }

    private ButtonBase PrimaryButton
    {
        get;
        set;
    }

    /// <summary>
    /// True if either a WPF Owner or a native owner handle is set; with neither, ShowDialog
    /// consults the owner provider.
    /// </summary>
    private bool HasOwner => Owner != null || OwnerHandle != IntPtr.Zero;

    public event CancelEventHandler PrimaryButtonClick;

    public event CancelEventHandler CloseButtonClick;

    static ContentDialog()
    {
        // This points the default style lookup at ContentDialog, so the theme style for this type
        // supplies the template rather than the plain Window style.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(forType: typeof(ContentDialog), typeMetadata: new FrameworkPropertyMetadata(defaultValue: typeof(ContentDialog)));
        // WPF rejects AllowsTransparency set to true unless WindowStyle is None, so both defaults
        // are overridden together.
        Window.AllowsTransparencyProperty.OverrideMetadata(forType: typeof(ContentDialog), typeMetadata: new FrameworkPropertyMetadata(defaultValue: true));
        Window.WindowStyleProperty.OverrideMetadata(forType: typeof(ContentDialog), typeMetadata: new FrameworkPropertyMetadata(defaultValue: WindowStyle.None));
        // Only coercion is added here; the coercion swaps in the string template when no template
        // is given.
        ContentControl.ContentTemplateProperty.OverrideMetadata(forType: typeof(ContentDialog), typeMetadata: new FrameworkPropertyMetadata
        {
            CoerceValueCallback = CoerceContentTemplate
        });
        // The TextBlock binds Text to the dialog's Content through a TemplateBinding and takes its
        // Style from the "body-large" resource by reference, so it follows changes to that
        // resource; sealing freezes the template for sharing.
        var stringTemplate = new DataTemplate();
        var factory = new FrameworkElementFactory(type: typeof(TextBlock));
        factory.SetValue(dp: TextBlock.TextProperty, value: new TemplateBindingExtension(property: ContentProperty));
        factory.SetResourceReference(dp: StyleProperty, name: "body-large");
        stringTemplate.VisualTree = factory;
        stringTemplate.Seal();
        _stringTemplate = stringTemplate;
    }

    /// <summary>
    /// The interop helper needs this window instance, and the close command binding lets template
    /// elements that issue SystemCommands.CloseWindowCommand reach CloseWindow.
    /// </summary>
    public ContentDialog()
    {
        App.EnsureApp();
        _interopHelper = new WindowInteropHelper(window: this);
        _dialogOwnerProvider = SimpleIoc.Default.GetInstance<IDialogOwnerProvider>();
        CommandBindings.Add(commandBinding: new CommandBinding(command: SystemCommands.CloseWindowCommand, executed: CloseWindow));
        SharedHelpers.DisableActivationOnClick(window: this);
    }

    /// <summary>
    /// Handlers are removed from the old parts first, so that reapplying a template leaves no
    /// handlers on discarded elements and does not subscribe twice. Each part is optional: a
    /// missing part just leaves its behavior unwired.
    /// </summary>
    public override void OnApplyTemplate()
    {
        if (HeaderElement != null)
        {
            HeaderElement.MouseLeftButtonDown -= HeaderElement_MouseLeftButtonDown;
        }
        if (CloseButton != null)
        {
            CloseButton.Click -= CloseButton_Click;
        }
        if (PrimaryButton != null)
        {
            PrimaryButton.Click -= PrimaryButton_Click;
        }
        base.OnApplyTemplate();
        HeaderElement = GetTemplateChild(childName: "HeaderElement") as FrameworkElement;
        if (HeaderElement != null)
        {
            HeaderElement.MouseLeftButtonDown += HeaderElement_MouseLeftButtonDown;
        }
        CloseButton = GetTemplateChild(childName: "CloseButton") as ButtonBase;
        if (CloseButton != null)
        {
            CloseButton.Click += CloseButton_Click;
        }
        PrimaryButton = GetTemplateChild(childName: "PrimaryButton") as ButtonBase;
        if (PrimaryButton != null)
        {
            PrimaryButton.Click += PrimaryButton_Click;
        }
        // This recomputes visibility from the current text so the new template sees values
        // consistent with PrimaryButtonText and SecondaryButtonText.
        UpdatePrimaryButtonVisibility();
        UpdateSecondaryButtonVisibility();
    }

    /// <summary>
    /// The keyword new hides Window.ShowDialog, so the owner lookup runs only when the call goes
    /// through a ContentDialog-typed reference; a Window-typed call goes straight to the base
    /// method.
    /// </summary>
    public new bool? ShowDialog()
    {
        if (!HasOwner)
        {
            // A zero handle from the provider means no owner, so the dialog stays unowned and is
            // centered on the screen.
            IntPtr handle = _dialogOwnerProvider.GetDialogOwner();
            if (handle != IntPtr.Zero)
            {
                OwnerHandle = handle;
            }
        }
        // For example, with no Owner and the provider returning zero, HasOwner stays false and the
        // location becomes CenterScreen.
        WindowStartupLocation = HasOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        return base.ShowDialog();
    }

    /// <summary>
    /// This runs once the native handle exists, so handle-based centering can use it; a placement
    /// target wins over owner centering, and CenterScreen gets no extra work.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e: e);
        if (PlacementTargetHandle != IntPtr.Zero)
        {
            this.CenterOn(PlacementTargetHandle);
        }
        else if (WindowStartupLocation == WindowStartupLocation.CenterOwner)
        {
            this.CenterOnOwner();
        }
    }

    /// <summary>
    /// The coercion depends on the type of Content, so each content change re-runs it. Switching
    /// from a string to an element drops the string template and falls back to the base value.
    /// </summary>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent: oldContent, newContent: newContent);
        this.CoerceValue(dp: ContentTemplateProperty);
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e: e);
        if (BringToForeground)
        {
            Activate();
        }
    }

    /// <summary>
    /// Only a null base value is replaced, so an explicit ContentTemplate always wins. For example,
    /// with Content "Delete?" and no template, this returns _stringTemplate; with Content set to a
    /// Grid, it returns null.
    /// </summary>
    private static object CoerceContentTemplate(DependencyObject d, object baseValue)
    {
        var element = (ContentDialog)d;
        if (baseValue == null && element.Content is string)
        {
            return _stringTemplate;
        }
        return baseValue;
    }

    private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
    {
        SystemCommands.CloseWindow(window: this);
    }

    /// <summary>
    /// DragMove requires the left button to be down, which holds inside this handler, so pressing
    /// on the header lets the user move the borderless window.
    /// </summary>
    private void HeaderElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    /// <summary>
    /// All subscribers share one CancelEventArgs, so whatever Cancel holds after they all run
    /// decides the result: true keeps the dialog open, and no subscribers means Close runs.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        var handler = CloseButtonClick;
        if (handler != null)
        {
            var cancelEventArgs = new CancelEventArgs();
            handler(sender: this, e: cancelEventArgs);
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }
        Close();
    }

    /// <summary>
    /// Same cancel pattern as the close button, but acceptance sets DialogResult to true, which
    /// closes a modal window and makes ShowDialog return true; WPF throws if DialogResult is set on
    /// a window not shown modally.
    /// </summary>
    private void PrimaryButton_Click(object sender, RoutedEventArgs e)
    {
        var handler = PrimaryButtonClick;
        if (handler != null)
        {
            var cancelEventArgs = new CancelEventArgs();
            handler(sender: this, e: cancelEventArgs);
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }
        DialogResult = true;
    }
}
