/*
 * Displays FullText in a TextBlock with the parts that match SearchTerm in bold. Each of the three
 * dependency properties has a change callback that rebuilds the content through UpdateText, so
 * setting them in any order gives the same result. StartsWith mode bolds only a matching prefix,
 * and Contains mode bolds every occurrence. Both modes ignore case. If building the runs throws,
 * the control falls back to showing the plain text.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BrideDor.InlineAssistant.Snippet
{
    public class HighlightSearchTermTextBlock : TextBlock
    {
        public static readonly DependencyProperty SearchTermProperty =
            DependencyProperty.Register(nameof(SearchTerm), typeof(string), typeof(HighlightSearchTermTextBlock), 
                new FrameworkPropertyMetadata(null, OnSearchTermChanged));

        public static readonly DependencyProperty FullTextProperty =
            DependencyProperty.Register(nameof(FullText), typeof(string), typeof(HighlightSearchTermTextBlock), 
                new FrameworkPropertyMetadata(null, OnFullTextChanged));

        /// <summary>
        /// Defaults to StartsWith, so a control that never sets this property only highlights a
        /// prefix.
        /// </summary>
        public static readonly DependencyProperty SearchModeProperty =
            DependencyProperty.Register(nameof(SearchMode), typeof(HighlightSearchMode), typeof(HighlightSearchTermTextBlock), 
                new FrameworkPropertyMetadata(HighlightSearchMode.StartsWith, OnSearchModeChanged));

        public string FullText
        {
            get => (string)GetValue(FullTextProperty);
            set => SetValue(FullTextProperty, value);
        }
        
        public string SearchTerm
        {
            get => (string)GetValue(SearchTermProperty);
            set => SetValue(SearchTermProperty, value);
        }

        public HighlightSearchMode SearchMode
        {
            get => (HighlightSearchMode) GetValue(SearchModeProperty);
            set => SetValue(SearchModeProperty, value);
        }

        private void UpdateText()
        {
            // A null or empty FullText gives an empty TextBlock whatever the search term is.
            if (string.IsNullOrEmpty(FullText))
            {
                Text = string.Empty;
                return;
            }

            // With no term there is nothing to bold, so the whole text is shown as one plain
            // string.
            if (string.IsNullOrEmpty(SearchTerm))
            {
                Text = FullText;
                return;
            }

            try
            {
                // The old runs are cleared first, otherwise each update would append to the runs
                // of the previous one.
                Inlines.Clear();
                if (SearchMode == HighlightSearchMode.StartsWith)
                {
                    if (FullText.StartsWith(SearchTerm, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The bold run is cut from FullText rather than taken from SearchTerm, so
                        // the original casing stays; for example "Hello" with term "he" gives a
                        // bold "He" followed by a plain "llo".
                        Inlines.Add(new Run(FullText.Substring(0, SearchTerm.Length)) {FontWeight = FontWeights.Bold});
                        Inlines.Add(new Run(FullText.Substring(SearchTerm.Length)));
                    }
                    else
                    {
                        // A term that is not a prefix highlights nothing, even if it appears later
                        // in the text.
                        Text = FullText;
                    }
                }
                else if (SearchMode == HighlightSearchMode.Contains)
                {
                    // Escaping the term makes it match literally, so "a.b" does not match "axb".
                    MatchCollection matches = Regex.Matches(FullText, Regex.Escape(SearchTerm), RegexOptions.IgnoreCase);
                    // accumulatedStart is the end of the previous match, and the text between that
                    // point and the next match becomes a plain run; for "abcab" with term "ab" the
                    // runs are "", bold "ab", "c", bold "ab", "".
                    int accumulatedStart = 0;
                    foreach (Match match in matches)
                    {
                        Inlines.Add(new Run(FullText.Substring(accumulatedStart, (match.Index - accumulatedStart))));
                        Inlines.Add(new Run(FullText.Substring(match.Index, match.Length)) {FontWeight = FontWeights.Bold});
                        accumulatedStart = match.Index + match.Length;
                    }
                    // Adds the text after the last match, or the whole FullText when there were no
                    // matches.
                    Inlines.Add(new Run(FullText.Substring(accumulatedStart, (FullText.Length - accumulatedStart))));
                }
            }
            catch
            {
                // On any failure while building runs, the text is shown without highlighting.
                Text = FullText;
            }
        }

        /// <summary>
        /// Each of the three change callbacks rebuilds the text in full; none of them updates it
        /// incrementally.
        /// </summary>
        private static void OnFullTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var backgroundHighlight = (HighlightSearchTermTextBlock) sender;
            backgroundHighlight.UpdateText();
        }
        
        private static void OnSearchTermChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var backgroundHighlight = (HighlightSearchTermTextBlock) sender;
            backgroundHighlight.UpdateText();
        }

        private static void OnSearchModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var backgroundHighlight = (HighlightSearchTermTextBlock) sender;
            backgroundHighlight.UpdateText();
        }
    }
}
