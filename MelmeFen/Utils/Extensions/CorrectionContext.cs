using System;
using System.Linq;
using System.Threading.Tasks;
using MelmeFen.ViewModels.Tags;

namespace MelmeFen.Utils.Extensions
{
    /// <summary>
    /// A tag within its sentence: the sentence's text, the tag's first and last character in it, and the suggested correction.
    /// </summary>
    public class CorrectionContext
    {
        public string Text { get; set; }

        public int StartPos { get; set; }

        /// <summary>The index of the tag's last character in <see cref="Text"/>.</summary>
        public int EndPos { get; set; }

        public string Correction { get; set; }
    }

    public interface ICorrectionContextExtractor
    {
        Task<CorrectionContext> ExtractAsync(DocTagViewModel tag);
    }

    /// <summary>
    /// Reads a tag's sentence from the document through <see cref="ITextUtils"/>.
    /// </summary>
    public class CorrectionContextExtractor : ICorrectionContextExtractor
    {
        private readonly ITextUtils _textUtils;

        public CorrectionContextExtractor(ITextUtils textUtils)
        {
            _textUtils = textUtils;
        }

        public async Task<CorrectionContext> ExtractAsync(DocTagViewModel tag)
        {
            var sentence = await _textUtils.GetContainingSentenceAsync(tag).ConfigureAwait(false);
            var range = tag.Range;
            return await range.TaskRunner.InvokeAsync(() =>
            {
                using (sentence)
                {
                    var text = sentence.Text ?? "";
                    var start = Math.Max(0, Math.Min(text.Length, range.GetStart() - sentence.Start));
                    var end = Math.Max(start, Math.Min(text.Length, range.GetEnd() - sentence.Start)) - 1;
                    return new CorrectionContext
                    {
                        Text = text,
                        StartPos = start,
                        EndPos = end,
                        Correction = tag.Tag.Suggestions?.FirstOrDefault()
                    };
                }
            }).ConfigureAwait(false);
        }
    }
}
