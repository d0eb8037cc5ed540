/*
 * Presents the whole document as an analysis range that starts at 0 and takes its text from the
 * position map. Marked ranges are built through that map with a wavy underline.
 */
using System.Drawing;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.ViewModels.Interfaces;

namespace BrideDor.ViewModels
{
    internal class WholeDocumentRange : IDocumentRange
    {
		private readonly ITextPositionMap _map;

		private readonly ISelectionWrapper _doc;

		public WholeDocumentRange(ITextPositionMap map, ISelectionWrapper doc)
        {
            _map = map;
			_doc = doc;
        }

        public IOfficeRange GetRange(int tagStartPosInDoc, int tagEndPosInDoc, Color tagColor, string tagText)
        {
            if (_doc == null)
            {
                return null;
            }

            var start = tagStartPosInDoc;
            // The end passed on is one past tagEndPosInDoc, so a tag at 5 to 9 is requested as 5
            // to 10.
            var end = tagEndPosInDoc + 1;
            return _map.GetRange(_doc, start, end, tagColor, tagText, false, RangeUnderlineStyle.WavyLine);
        }

        public TextOffsetMap GetTextOffsetMap()
        {
            return new TextOffsetMap(GetText());
        }

        public string GetText()
        {
            return _map.Text;
        }

        public int GetStart()
		{
			return 0;
		}

		public int CachedStart { get; }
	}
}
