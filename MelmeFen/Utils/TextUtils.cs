using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ManagedOffice;
using MelmeFen.ViewModels.Tags;
using Microsoft.Office.Interop.Word;
using PRITENOTextObjectModel;

namespace MelmeFen.Utils
{
    /// <summary>
    /// One sentence of a selection: its range, where it stands and how many sentences the selection has.
    /// </summary>
    public class GetSentenceResult
    {
        public GetSentenceResult(IRange sentence, int sentenceIndex, int sentenceCount)
        {
            Sentence = sentence;
            SentenceIndex = sentenceIndex;
            SentenceCount = sentenceCount;
        }

        public IRange Sentence { get; }

        public int SentenceIndex { get; }

        public int SentenceCount { get; }
    }

    /// <summary>
    /// Sentence navigation over the editor's ranges. Every call runs on the ranges' own task runner.
    /// </summary>
    public interface ITextUtils
    {
        Task<IRange> GetContainingSentenceAsync(DocTagViewModel tag);

        Task<GetSentenceResult> GetFirstSentenceAsync(IRange selection);

        /// <summary>The sentence of the selection after <paramref name="current"/>; null at the last one.</summary>
        Task<GetSentenceResult> GetNextSentenceAsync(IRange selection, IRange current);

        /// <summary>The sentence of the selection before <paramref name="current"/>; null at the first one.</summary>
        Task<GetSentenceResult> GetPreviousSentenceAsync(IRange selection, IRange current);
    }

    /// <summary>
    /// <see cref="ITextUtils"/> over Word ranges, whose sentences Word finds.
    /// </summary>
    public class WordTextUtils : ITextUtils
    {
        public Task<IRange> GetContainingSentenceAsync(DocTagViewModel tag)
        {
            var range = (ManagedRange)tag.Range.GetRange();
            return range.TaskRunner.InvokeAsync<IRange>(() =>
            {
                var sentence = range.Duplicate();
                sentence.Expand(WdUnits.wdSentence);
                return sentence;
            });
        }

        public Task<GetSentenceResult> GetFirstSentenceAsync(IRange selection) => GetSentenceAsync(selection, null, 0);

        public Task<GetSentenceResult> GetNextSentenceAsync(IRange selection, IRange current) => GetSentenceAsync(selection, current, 1);

        public Task<GetSentenceResult> GetPreviousSentenceAsync(IRange selection, IRange current) => GetSentenceAsync(selection, current, -1);

        private static Task<GetSentenceResult> GetSentenceAsync(IRange selection, IRange current, int step)
        {
            var range = (ManagedRange)selection;
            return range.TaskRunner.InvokeAsync(() =>
            {
                var spans = GetSentenceSpans(range);
                if (spans.Count == 0)
                    return null;
                var index = 0;
                if (current != null)
                {
                    index = spans.FindIndex(s => s.Start <= current.Start && current.Start < s.End);
                    if (index < 0)
                        return null;
                    index += step;
                }
                if (index < 0 || index >= spans.Count)
                    return null;
                var sentence = range.Duplicate();
                sentence.Start = spans[index].Start;
                sentence.End = spans[index].End;
                return new GetSentenceResult(sentence, index, spans.Count);
            });
        }

        /// <summary>
        /// The sentences of the range, each cut to the range and left out when only white space is left.
        /// </summary>
        private static List<(int Start, int End)> GetSentenceSpans(ManagedRange selection)
        {
            var spans = new List<(int Start, int End)>();
            int start = selection.Start, end = selection.End;
            using (var probe = selection.Duplicate())
            {
                var position = start;
                while (position < end)
                {
                    probe.Start = position;
                    probe.End = position;
                    probe.Expand(WdUnits.wdSentence);
                    var sentenceStart = Math.Max(probe.Start, start);
                    var sentenceEnd = Math.Min(probe.End, end);
                    if (sentenceEnd <= position)
                        break;
                    probe.Start = sentenceStart;
                    probe.End = sentenceEnd;
                    if (!StringEx.IsNullOrWhiteSpaceEx(probe.Text))
                        spans.Add((sentenceStart, sentenceEnd));
                    position = sentenceEnd;
                }
            }
            return spans;
        }
    }
}
