/*
 * Filters the popup's items against the text typed so far. Each change to SearchString rebuilds a
 * list of trailing word runs, and an item matches when its text starts with one of them, ignoring
 * case.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrideDor.InlineAssistant.TermAutoComplete
{
    public class TermBasePopupViewModel : InlineAssistantPopupViewModel<TermBaseItem>
    {
        private List<string> _keyWords;
        private string _searchString;

        public TermBasePopupViewModel(List<TermBaseItem> items) : base(items) { }

        public override string SearchString
        {
            get => _searchString;
            set
            {
                if (string.Equals(_searchString, value))
                {
                    return;
                }
                _searchString = value;
                RaisePropertyChanged(nameof(SearchString));

                // Keywords are rebuilt once here, so FilterPredicate does not split the string for
                // every item.
                _keyWords = SplitSearchString();
            }
        }

        public override bool FilterPredicate(TermBaseItem termBaseItem, string searchString)
        {
            if (_keyWords == null || _keyWords.Count == 0)
            {
                return true;
            }

            var matchedString = _keyWords.FirstOrDefault(item => termBaseItem.Text.StartsWith(item.Trim(), StringComparison.OrdinalIgnoreCase));
            if (matchedString != null)
            {
                // Stores the match so GetSearchString and KeyWord report which typed text matched.
                termBaseItem.SearchString = matchedString;
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            foreach (var item in Items)
            {
                // Clears matches left over from the previous search.
                item.SearchString = null;
            }
            base.Reset();
        }

        /// <summary>
        ///  Split 'I love apple' by empty space to ['I', 'love', 'apple']
        ///  Return ['I love apple', 'love apple', 'apple']
        /// </summary>
        private List<string> SplitSearchString()
        {
            string[] separator = { " " };
            string nextWords = "";
            List<string> keyWords = new List<string>();
            if (string.IsNullOrEmpty(SearchString))
            {
                return keyWords;
            }

            // The capture group keeps whitespace as separate entries. Empty entries from adjacent
            // separators are dropped.
            var words = Regex.Split(SearchString, @"(\s)").Where(word => !string.IsNullOrEmpty(word)).ToArray();

            // Walks backward, prefixing each entry, and records the run after every word, so runs
            // are added shortest first.
            for (int i = words.Length - 1; i >= 0; i--)
            {
                var word = words[i];
                nextWords = word + nextWords;
                // Skip the space
                if (!separator.Contains(word))
                {
                    keyWords.Add(nextWords);
                }
            }
            return keyWords;
        }
    }
}
