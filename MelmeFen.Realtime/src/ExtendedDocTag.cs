/*
 * Represents one issue found in a span of text, with its position, report, category, suggestions
 * and display colors. The constructor can rebase the incoming start and end by the difference
 * between text-element and code-unit counts in the paragraph. It then picks the colors and, for
 * acronym-consistency tags, adjusts the first suggestion. Two position pairs are kept:
 * StartPos/EndPos for the underlying tag, and StartPosInDoc/EndPosInDoc, which add the offsets
 * recorded by AdjustPosition. CreateCopy makes a variant for different text, with the end shifted
 * and a fresh Id.
 */
namespace MelmeFen.Realtime
{
	using MelmeFen.Highlights;
	using MelmeFen.Utils;
	using System;
	using System.Collections.Generic;
	using System.Drawing;

    public class ExtendedDocTag : IExtendedDocTag
	{
		private int _startPos;
		private int _endPos;
		private string _report;
		private readonly List<string> _urls;
		private readonly string _category;
		private readonly string _subcategory;
		private readonly string _hint;
		private readonly List<string> _suggestions;
		private string _helpId;
		private readonly long? _helpArticleId;
		private string _id;

		/// <summary>
		/// Offsets between the document positions given to AdjustPosition and _startPos/_endPos;
		/// they stay zero until that call, so until then the InDoc properties equal
		/// StartPos/EndPos.
		/// </summary>
		private int _startOffset;
		private int _endOffset; 

		public ExtendedDocTag(string text,
			int startPos,
			int endPos,
			string report,
			List<string> urls,
			string category,
			string subcategory,
			string hint,
			List<string> suggestions,
			string helpId,
			string id,
			bool invisible,
			int? color,
			long? helpArticleId,
			string realtimeCategory,
			string realtimeColor,
			string rephraseContext,
			string rephraseModel,
			bool allowOverlaps,
			string hashId,
			string paragraph = null)
		{
			// Runs before the fields are assigned so the stored positions are already rebased; a
			// null paragraph leaves them as passed.
			AdjustPositions(ref startPos, ref endPos, paragraph);
			_startPos = startPos;
			_endPos = endPos;
			_report = report;
			_urls = urls;
			_category = category;
			_subcategory = subcategory;
			_hint = hint;
			_suggestions = suggestions;
			_helpId = helpId;
			_helpArticleId = helpArticleId;
			_id = id;
			Invisible = invisible;
			Text = text;

			_startOffset = 0;
			_endOffset = 0;

			// A nullable comparison is false for null, so a missing or non-positive table color
			// falls back to the palette chosen from report and category.
			Color = (color > 0) ? HighlightPalette.GetColorForTables(color.Value) : HighlightPalette.GetColor(report, category);
			RealtimeCategory = realtimeCategory.DefaultIfNullOrEmpty("Grammar");
			RealtimeColor = HighlightPalette.GetRealtimeColor(realtimeColor);
			RephraseContext = rephraseContext;
			RephraseModel = rephraseModel;

			AllowOverlaps = allowOverlaps;
			HashId = hashId;

            // Simple hack to add period for acronyms if required   
            if (category == "consistencyAcronyms")
            {
                // The first suggestion gets a trailing period only when it already contains one,
                // e.g. "U.S" becomes "U.S."; _suggestions is the caller's list, so the caller sees
                // the change.
                if (_suggestions?.Count > 0)
                {
                    if (_suggestions[0].Contains(".") && !_suggestions[0].EndsWith("."))
                        _suggestions[0] += ".";
                }
                
            }

        }

		/// <summary>
		/// Same as the main constructor plus PremiumState and Example; when adjustPositions is
		/// false the paragraph is replaced by null, so no rebasing happens.
		/// </summary>
		public ExtendedDocTag(string text, int startPos, int endPos, string report, List<string> urls, string category, string subcategory,
			string hint, List<string> suggestions, string helpId, string id, bool invisible, int? color, long? helpArticleId,
			string realtimeCategory, string realtimeColor, string rephraseContext, string rephraseModel, bool allowOverlaps,
			string hashId, string premiumState, string example, bool adjustPositions, string paragraph)
			: this(text, startPos, endPos, report, urls, category, subcategory, hint, suggestions, helpId, id, invisible, color,
				helpArticleId, realtimeCategory, realtimeColor, rephraseContext, rephraseModel, allowOverlaps, hashId,
				adjustPositions ? paragraph : null)
		{
			PremiumState = premiumState;
			Example = example;
		}

		public string PremiumState { get; }

		public string Example { get; }

		public Color Color { get; }

        public string Text { get; private set; }

		public string Category => _category;

		public string Subcategory => _subcategory;

		/// <summary>
		/// Stores differences, not values: with _startPos 10, _endPos 14 and a call with 110 and
		/// 115, the offsets are 100 and 101, so the InDoc properties give 110 and 115, and they
		/// keep those offsets if AdjustPositionOfUnderlyingTag later moves the base to 20 and 24
		/// (giving 120 and 125).
		/// </summary>
		public void AdjustPosition(int start, int end)
		{
			_startOffset = start - _startPos;
			_endOffset = end - _endPos;
		}

        public void AdjustPositionOfUnderlyingTag(int start, int end)
        {
            _startPos = start;
            _endPos = end;
        }

        public int StartPos => _startPos;

        public int EndPosInDoc => _endPos + _endOffset;

        public int StartPosInDoc => _startPos + _startOffset;

        public int EndPos => _endPos;

		public List<string> Suggestions => _suggestions;

		public string Report => _report;

		public string Id => _id;

		public string HashId { get; }

		public bool Invisible { get; }

		public string Hint => _hint;

		public string HelpId => _helpId;

		public long? HelpArticleId => this._helpArticleId;

		public List<string> Urls => this._urls;

		public string RealtimeCategory { get; }

        public Color RealtimeColor { get; }

		public string RephraseContext { get; }

		public string RephraseModel { get; }
		
		public bool AllowOverlaps { get; }

		public int OverlappingLevel { get; set; }

		public IExtendedDocTag CreateCopy(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new ArgumentException("'text' cannot be null or empty", nameof(text));
			}
			// MemberwiseClone is shallow, so the copy shares the Urls and Suggestions lists with
			// this tag.
			var tagCopy = (ExtendedDocTag)MemberwiseClone();
			// The start stays and the end moves by the length change, e.g. text "cat" replaced by
			// "cats" moves the end one position further.
			tagCopy._endPos += text.Length - tagCopy.Text.Length;
			tagCopy.Text = text;
			tagCopy._id = Guid.NewGuid().ToString("D");
			return tagCopy;
		}

		public void SetReportAndHelpId(string report, string helpId)
		{
			this._report = report;
			this._helpId = helpId;
		}

		/// <summary>
		/// Positions are calculated by pwaf. Now takes *.Net code units length - shorten (short version has issue with smiles. ex. ;) ) 
		/// we are changing it to the standard *.Net length  
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="paragraph"></param>
		private static void AdjustPositions(ref int start, ref int end, string paragraph)
		{
			// Nothing to rebase without a paragraph, for an empty or reversed span, or when the
			// end is at or past the paragraph's last index.
			if (string.IsNullOrEmpty(paragraph) || end <= start || end >= paragraph.Length)
			{
				return;
			}

			int startAdjustment = 0;
			if (start > 1)
			{
				// Text-element count of the prefix minus its code-unit count; if the prefix holds
				// two surrogate-pair emoji (four units) counted as two elements, this is -2.
				// Skipped when start is 0 or 1.
				startAdjustment = paragraph.Substring(0, start).GetLengthInTextElements() - start;
			}
			// The end moves by the prefix shift plus the shift inside the span itself, measured
			// over the inclusive range start..end. Continuing the example, "ab" after the emoji
			// adds no shift, so start 4 and end 5 become 2 and 3.
			int stopAdjustment = startAdjustment;

			int lengthWithOffsets = end - start + 1;
			if (lengthWithOffsets > 1)
			{
				stopAdjustment += paragraph.Substring(start, lengthWithOffsets).GetLengthInTextElements() - lengthWithOffsets;
            }

			start += startAdjustment;
			end += stopAdjustment;
		}
	}
}
