/*
 * A button control that shows one rephrase suggestion as formatted text, keeps the suggestion's
 * IsHovered flag in step with the mouse, and copies the suggestion text to the clipboard from a
 * copy button in its template. Setting Suggestion hands the hover flag from the old suggestion to
 * the new one and rebuilds the text. Applying the template finds the TextBlock and CopyButton
 * parts, moves the click handler to the new copy button and rebuilds the text. The text can only
 * be built once the TextBlock part exists, so it is rebuilt on both events, whichever comes last.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using TelroRia.SDK.Model;
using PRITENOOfficeMonitor;
using PRITENOServiceShared;

namespace BrideDor.Rephrase
{
    public class RephraseSuggestionPresenter : Button
    {
        static RephraseSuggestionPresenter()
        {
            // Makes the default style lookup use this type, so the control takes its own themed
            // template rather than Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RephraseSuggestionPresenter),
                new FrameworkPropertyMetadata(typeof(RephraseSuggestionPresenter)));
        }

        public RephraseSuggestion Suggestion
        {
            get { return (RephraseSuggestion)GetValue(SuggestionProperty); }
            set { SetValue(SuggestionProperty, value); }
        }

        public static readonly DependencyProperty SuggestionProperty = DependencyProperty.Register(
            nameof(Suggestion),
            typeof(RephraseSuggestion),
            typeof(RephraseSuggestionPresenter),
            new PropertyMetadata(OnSuggestionChanged));

        private static void OnSuggestionChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((RephraseSuggestionPresenter)d).OnSuggestionChanged((RephraseSuggestion)e.OldValue,
                (RephraseSuggestion)e.NewValue);
        }

        /// <summary>
        /// Clears the old suggestion's hover flag so a suggestion no longer shown does not stay
        /// marked as hovered. Seeds the new one from the current IsMouseOver, because
        /// OnPropertyChanged only reacts to later changes of IsMouseOver.
        /// </summary>
        private void OnSuggestionChanged(RephraseSuggestion oldSuggestion,
            RephraseSuggestion newSuggestion)
        {
            if (oldSuggestion != null)
            {
                oldSuggestion.IsHovered = false;
            }

            if (newSuggestion != null)
            {
                newSuggestion.IsHovered = IsMouseOver;
            }

            UpdateInlines();
        }

        public Visibility SeparatorVisibility
        {
            get { return (Visibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SeparatorVisibilityProperty =
            DependencyProperty.Register(
                nameof(SeparatorVisibility),
                typeof(Visibility),
                typeof(RephraseSuggestionPresenter),
                new PropertyMetadata(Visibility.Visible));

        public Visibility HoverIndicatorVisibility
        {
            get { return (Visibility)GetValue(HoverIndicatorVisibilityProperty); }
            set { SetValue(HoverIndicatorVisibilityProperty, value); }
        }

        public static readonly DependencyProperty HoverIndicatorVisibilityProperty =
            DependencyProperty.Register(
                nameof(HoverIndicatorVisibility),
                typeof(Visibility),
                typeof(RephraseSuggestionPresenter),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Template parts, null until OnApplyTemplate finds them, and still null if the template
        /// has no part of that name and type.
        /// </summary>
        private TextBlock TextBlock { get; set; }
        private CopyButton CopyButton { get; set; }

        /// <summary>
        /// Clears the old TextBlock's text and detaches the handler from the old copy button before
        /// the parts are looked up again, so a replaced template keeps no stale text and no
        /// duplicate click subscription.
        /// </summary>
        public override void OnApplyTemplate()
        {
            TextBlock?.Inlines.Clear();

            if (CopyButton != null)
            {
                CopyButton.Click -= OnCopyButtonClick;
            }

            base.OnApplyTemplate();

            TextBlock = GetTemplateChild("TextBlock") as TextBlock;
            CopyButton = GetTemplateChild("CopyButton") as CopyButton;

            // A Suggestion set before the template was applied found no TextBlock and built
            // nothing, so the text is built here.
            UpdateInlines();

            if (CopyButton != null)
            {
                CopyButton.Click += OnCopyButtonClick;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Mirrors each later mouse-over change onto the current suggestion, which
            // OnSuggestionChanged seeded when it was set.
            if (e.Property == IsMouseOverProperty)
            {
                var suggestion = this.Suggestion;
                if (suggestion != null)
                {
                    suggestion.IsHovered = (bool)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Rebuilds the text from the suggestion's diffs, or from its plain Text when Diffs is null
        /// or empty. For example, diffs Unchanged "The ", Required "quick", ToAdd " fox" give "The
        /// " plain, "quick" semibold and " fox" plain. A diff whose operation matches none of the
        /// three cases, including a null operation, adds no text.
        /// </summary>
        private void UpdateInlines()
        {
            var inlines = TextBlock?.Inlines;
            if (inlines == null)
            {
                return;
            }

            // Clearing comes before the null check, so setting Suggestion to null leaves the text
            // empty.
            inlines.Clear();

            var suggestion = this.Suggestion;
            if (suggestion == null)
            {
                return;
            }

            var diffs = suggestion.Diffs;
            if (diffs != null && diffs.Count > 0)
            {
                foreach (var diff in diffs)
                {
                    // The cast to a nullable enum lets a null Operation reach the switch and match
                    // no case.
                    var operation = (DocTagDiffOperation?)diff.Operation;
                    switch (operation)
                    {
                        case DocTagDiffOperation.DiffTagRequired:
                            var run = new Run(diff.Text)
                            {
                                FontWeight = FontWeights.SemiBold,
                            };
                            inlines.Add(run);
                            break;

                        case DocTagDiffOperation.DiffTagToAdd:
                        case DocTagDiffOperation.DiffTagUnchanged:
                            inlines.Add(diff.Text);
                            break;
                    }
                }
            }
            else
            {
                inlines.Add(suggestion.Text);
            }
        }

        /// <summary>
        /// Records a metrics event with the suggestion's model id and index, then copies its Text.
        /// The copy button is checked only when the copy succeeds.
        /// </summary>
        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            // Track user action
            var suggestion = this.Suggestion;
            if (suggestion != null)
            {
                var type = ProductMetricsType.SubscriptionCoreMetrics;
                string eventName = "Copy";
                var location = ProductMetricsLocation.CopyRephraseSuggestion;

                var properties = new Dictionary<string, string>
                {
                    ["model"] = suggestion.Result.Tag.HelpId,
                    ["index"] = suggestion.Index.ToString(),
                };

                AppInsights.TrackEvent(type, eventName, location, properties: properties);

                // Clipboard.SetText can throw when the clipboard cannot be opened. The error is
                // logged and the button stays unchecked.
                try
                {
                    Clipboard.SetText(suggestion.Text);
                    CopyButton.IsChecked = true;
                }
                catch (Exception ex)
                {
                    GlobalExceptionHandler.LogError(ex);
                }
            }
        }
    }
}
