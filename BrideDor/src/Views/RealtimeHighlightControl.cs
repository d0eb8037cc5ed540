/*
 * A lookless card control shows one suggestion, the DocTagViewModel in its DataContext, and turns
 * clicks on named template parts into view-model actions. OnApplyTemplate finds the header, help,
 * purchase, rephrase and style-guide parts and wires their handlers. Each handler reads the
 * current DataContext when it fires. Every DataContext change recomputes the read-only Kind; a
 * change to another suggestion abandons any rephrase request still running, through the shared
 * _rephraseCts, so a card reused for another suggestion never shows rephrasings for the old one.
 * The rephrase flow awaits the containing sentence and then the popup, and cleans up differently
 * depending on whether it was cancelled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using BrideDor.Views.AAUtils;
using PRITENOOfficeMonitor;
using TelroRia.SDK.Model;
using BrideDor.Resources;
using MelmeFen;
using MelmeFen.Rephrase;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Tags;
using PRITENOTextObjectModel;

namespace BrideDor.Views
{
    public class RealtimeHighlightControl : Control
    {
        /// <summary>
        /// The first instance constructed resolves this from SimpleIoc, and every card then shares
        /// it; only the rephrase flow reads it.
        /// </summary>
        private static ITextUtils _textUtils;
        
        static RealtimeHighlightControl()
        {
            // Points the default style key at this type, so WPF takes the control's template from
            // the theme style keyed by RealtimeHighlightControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RealtimeHighlightControl), new FrameworkPropertyMetadata(typeof(RealtimeHighlightControl)));
        }

        public RealtimeHighlightControl()
        {
            if (_textUtils == null)
            {
                _textUtils = SimpleIoc.Default.GetInstance<ITextUtils>();
            }
            
            // Kind and the rephrase state depend on the DataContext, so they are refreshed on
            // every change instead of being bound.
            DataContextChanged += OnDataContextChanged;
        }

        #region Dependency properties

        /// <summary>
        /// Read-only to callers: only OnDataContextChanged sets Kind, through the private key.
        /// </summary>
        private static readonly DependencyPropertyKey KindPropertyKey = DependencyProperty.RegisterReadOnly("Kind", typeof(RealtimeHighlightKind), typeof(RealtimeHighlightControl), null);
        public static readonly DependencyProperty KindProperty = KindPropertyKey.DependencyProperty;
        public RealtimeHighlightKind Kind
        {
            get => (RealtimeHighlightKind) GetValue(KindProperty);
            private set => SetValue(KindPropertyKey, value);
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(RealtimeHighlightControl));
        public bool IsOpen
        {
            get => (bool) GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }
        
        public static readonly DependencyProperty IsHelpAvailableProperty = DependencyProperty.Register("IsHelpAvailable", typeof(bool), typeof(RealtimeHighlightControl));
        public bool IsHelpAvailable
        {
            get => (bool) GetValue(IsHelpAvailableProperty);
            set => SetValue(IsHelpAvailableProperty, value);
        }

        public static readonly DependencyProperty PremiumStateProperty = DependencyProperty.Register("PremiumState", typeof(PremiumDocTagState), typeof(RealtimeHighlightControl), null);
        public PremiumDocTagState PremiumState
        {
            get => (PremiumDocTagState) GetValue(PremiumStateProperty);
            set => SetValue(PremiumStateProperty, value);
        }
        
        public static readonly DependencyProperty PremiumRequiredProperty = DependencyProperty.Register("PremiumRequired", typeof(bool), typeof(RealtimeHighlightControl));
        public bool PremiumRequired
        {
            get => (bool) GetValue(PremiumRequiredProperty);
            set => SetValue(PremiumRequiredProperty, value);
        }
        
        public static readonly DependencyProperty IsInSidebarProperty = DependencyProperty.Register("IsInSidebar", typeof(bool), typeof(RealtimeHighlightControl));
        public bool IsInSidebar
        {
            get => (bool) GetValue(IsInSidebarProperty);
            set => SetValue(IsInSidebarProperty, value);
        }
        
        public static readonly DependencyProperty CanRephraseProperty = DependencyProperty.Register("CanRephrase", typeof(bool), typeof(RealtimeHighlightControl));
        public bool CanRephrase
        {
            get => (bool)GetValue(CanRephraseProperty);
            set => SetValue(CanRephraseProperty, value);
        }

        /// <summary>
        /// True from the moment a rephrase request starts until it finishes without cancellation.
        /// ShowRephrasingsButton_Click uses it to ignore repeated clicks, and a DataContext change
        /// clears it.
        /// </summary>
        private static readonly DependencyPropertyKey IsEnteringRephraseModePropertyKey = DependencyProperty.RegisterReadOnly("IsEnteringRephraseMode", typeof(bool), typeof(RealtimeHighlightControl), null);
        public static readonly DependencyProperty IsEnteringRephraseModeProperty = IsEnteringRephraseModePropertyKey.DependencyProperty;
        public bool IsEnteringRephraseMode
        {
            get => (bool)GetValue(IsEnteringRephraseModeProperty);
            private set => SetValue(IsEnteringRephraseModePropertyKey, value);
        }
        
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RealtimeHighlightControl));
        
        
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are removed from the previous template's parts before each lookup, so
            // applying a new template neither doubles handlers nor keeps old parts wired. A part
            // missing from the template comes back null and gets no handler. The same pattern
            // repeats for each part below.
            if (NormalHeader != null)
                NormalHeader.MouseLeftButtonUp -= NormalHeader_OnMouseUp;
            NormalHeader = GetTemplateChild("NormalHeader") as FrameworkElement;
            if (NormalHeader != null)
                NormalHeader.MouseLeftButtonUp += NormalHeader_OnMouseUp;
            
            if (HelpButton != null)
                HelpButton.Click -= HelpButton_Click;
            HelpButton = GetTemplateChild("HelpButton") as Button;
            if (HelpButton != null)
                HelpButton.Click += HelpButton_Click;

            if (PurchaseButton != null)
                PurchaseButton.Click -= PurchaseButton_Click;
            PurchaseButton = GetTemplateChild("PurchaseButton") as Button;
            if (PurchaseButton != null)
                PurchaseButton.Click += PurchaseButton_Click;

            if (ShowRephrasingsButton != null)
                ShowRephrasingsButton.Click -= ShowRephrasingsButton_Click;
            ShowRephrasingsButton = GetTemplateChild("ShowRephrasingsButton") as Button;
            if (ShowRephrasingsButton != null)
                ShowRephrasingsButton.Click += ShowRephrasingsButton_Click;
            
            if (StyleGuideBadge != null)
                StyleGuideBadge.Click -= StyleGuideBadge_Click;
            StyleGuideBadge = GetTemplateChild("StyleGuideBadge") as ButtonBase;
            if (StyleGuideBadge != null)
                StyleGuideBadge.Click += StyleGuideBadge_Click;
        }
        

        /// <summary>
        /// Cancellation source for the rephrase request in progress, or null. OnDataContextChanged
        /// cancels it. The click handler clears it only if it still holds the same instance, so a
        /// newer request's source is never wiped.
        /// </summary>
        private CancellationTokenSource _rephraseCts;

        private FrameworkElement NormalHeader { get; set; }
        private Button HelpButton { get; set; }
        private Button PurchaseButton { get; set; }
        private Button ShowRephrasingsButton { get; set; }
        private ButtonBase StyleGuideBadge { get; set; }
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Pending rephrase work is cancelled and dropped only when a non-null DataContext
            // replaces the old one.
            if (_rephraseCts != null && e.NewValue != null)
            {
                TryCatch.Run(_rephraseCts.Cancel, true);
                TryCatch.Run(_rephraseCts.Dispose, true);
                _rephraseCts = null;
            }
            
            // Reset unconditionally, so a new suggestion never starts with the rephrase button
            // locked. For example, a click still awaiting the sentence when the context changes
            // will see cancellation and leave this flag false.
            IsEnteringRephraseMode = false;
            // A null DataContext, or one that is not a DocTagViewModel, gives
            // RealtimeHighlightKind.Default.
            Kind = GetHighlightKind(e.NewValue as DocTagViewModel);
        }

        private void NormalHeader_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is DocTagViewModel docTag)
            {
                // The open logic runs through the tag's TextTaskRunner rather than inline in this
                // handler.
                docTag.TextTaskRunner.BeginInvoke(() =>
                {
                    // When premium is required, the tag is closed first and then reopened with
                    // OpenPopup set; otherwise it opens with null options.
                    if (docTag.PremiumRequired)
                    {
                        docTag.IsOpen = false;
                        docTag.Open(new DocTagViewModelOpenOptions { OpenPopup = true });
                    }
                    else
                    {
                        docTag.Open(null);
                    }
                });
            }

            // Marked handled even when the DataContext is not a DocTagViewModel, so the mouse-up
            // never bubbles further.
            e.Handled = true;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DocTagViewModel tag && tag.IsHelpAvailable)
            {
                // The card's absolute placement is stored on the tag before HelpCommand runs, so
                // the command can position help against this card.
                var boundsRect = this.GetAbsolutePlacement(true);
                tag.SetHelpLocation(boundsRect);
                tag.HelpCommand.Execute(null);
            }
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button reports a different metrics location depending on whether the card
            // sits in the sidebar or in the text popup.
            var location = IsInSidebar ? ProductMetricsLocation.Sidebar : ProductMetricsLocation.TextUnitPopup;
            PurchaseHelper.RequestPurchase(location, null, null, null);
        }
        
        private async void ShowRephrasingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Handled first, so even an ignored repeat click doesn't bubble.
            e.Handled = true;

            // Blocks overlapping requests while an earlier one is still awaiting.
            if (IsEnteringRephraseMode)
                return;

            if (DataContext is DocTagViewModel docTag)
            {
                var cts = new CancellationTokenSource();
                var ct = cts.Token;
                // Published so a DataContext change can cancel this request. ct and cts are kept
                // locally because _rephraseCts may be replaced or nulled before the awaits return.
                _rephraseCts = cts;
                
                IRange sentence = null;

                IsEnteringRephraseMode = true;
                
                try
                {
                    sentence = await _textUtils.GetContainingSentenceAsync(docTag).WithUIContext();
                    // The context may have changed during the await; if so, the result belongs to
                    // an old suggestion and is abandoned, and finally disposes the sentence.
                    if (ct.IsCancellationRequested)
                        return;
                    // When no containing sentence is found, the user sees the same error as for an
                    // exception.
                    if (sentence == null)
                    {
                        ShowRephrasingError(docTag);
                        return;
                    }
                
                    var opts = new RephraseOptions
                    {
                        Model = docTag.Tag.RephraseModel,
                        Context = docTag.Tag.RephraseContext,
                        InitiatingTag = docTag,
                        AnalysisContext = docTag.AnalysisContext,
                    };
                    await docTag.AnalysisContext.Interactions.ShowRephrasePopupAsync(sentence, opts, ct).WithUIContext();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is quiet: nothing is logged or shown.
                    return;
                }
                catch (Exception err)
                {
                    // Any other failure is logged and then shown as the rephrasing error.
                    GlobalExceptionHandler.LogError(err, null, null);
                    ShowRephrasingError(docTag);
                }
                finally
                {
                    // On cancellation, the sentence range is disposed on its own TaskRunner, and
                    // the flag stays as OnDataContextChanged left it. Otherwise the flag is
                    // cleared so the button works again.
                    if (ct.IsCancellationRequested)
                    {
                        sentence?.TaskRunner.BeginInvoke(sentence.Dispose);
                    }
                    else
                    {
                        IsEnteringRephraseMode = false;
                    }
                    
                    // This request's source is always disposed. The field is cleared only if no
                    // newer request or DataContext change has replaced it.
                    cts.Dispose();
                    if (_rephraseCts == cts)
                        _rephraseCts = null;
                }
            }
        }
        
        /// <summary>
        /// Shared by the missing-sentence path and the exception path; the message and title come
        /// from localized AppStrings.
        /// </summary>
        private void ShowRephrasingError(DocTagViewModel docTag) =>
            TaskRunner.Instance.BeginInvoke(() =>
                docTag.AnalysisContext.Interactions.ShowExclamation(
                    AppStrings.RephrasingErrorContent,
                    AppStrings.RephrasingErrorTitle), false);
        
        private void StyleGuideBadge_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start on a URL hands it to the shell, which opens the style-guide page,
            // built from the configured website address, in the default browser.
            Process.Start(PritenoSettings.Instance.GetWebsiteUrl($"en/App/StyleGuides"));
        }

        private static RealtimeHighlightKind GetHighlightKind(DocTagViewModel tag)
        {
            if (tag != null)
            {
                // Order matters: a ConsistencyTagViewModel is reported as Consistency even if it
                // is also term information.
                if (tag is ConsistencyTagViewModel)
                    return RealtimeHighlightKind.Consistency;
                if (tag.IsTermInformation)
                    return RealtimeHighlightKind.TermInformation;
            }
            return RealtimeHighlightKind.Default;
        }
    }
}
