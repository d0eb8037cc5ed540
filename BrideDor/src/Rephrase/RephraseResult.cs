/*
 * Holds the outcome of one rewrite request and each alternative offered from it, with every
 * suggestion pointing back to the result it came from so the highlighted text and tag stay
 * reachable.
 */
using System.Collections.Generic;
using TelroRia.SDK.Model;
using MelmeFen.Rephrase;

namespace BrideDor.Rephrase
{
    internal record RephraseResult(string HighlightedText, ExternalTag Tag)
    {}

    public class RephraseSuggestion : GalaSoft.MvvmLight.ObservableObject
    {
        internal RephraseSuggestion(int index, string text, List<ExternalTagDiff> diffs, RephraseResult result)
        {
            Index = index;
            Text = text;
            Diffs = diffs;
            Result = result;
        }

        public int Index { get; }

        public string Text { get; }

        public List<ExternalTagDiff> Diffs { get; }

        bool _isHovered;
        public bool IsHovered
        {
            get => _isHovered;
            set
            {
                // Skipping equal values avoids raising change notifications when the hover state
                // is set again unchanged.
                if (_isHovered == value) return;
                _isHovered = value;
                RaisePropertyChanged();
            }
        }

        internal RephraseResult Result { get; }
    }
}
