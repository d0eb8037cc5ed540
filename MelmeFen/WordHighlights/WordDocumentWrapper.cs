using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.ViewModels.Interfaces;
using PRITENOTextObjectModel;

namespace MelmeFen.WordHighlights
{
    /// <summary>
    /// A Word document as the realtime checker sees it: its non-empty paragraphs are the blocks. Each block holds
    /// a live range of its paragraph, so blocks follow the edits of the document; asking for the blocks brings them
    /// up to date with the paragraphs (split, joined, new and removed paragraphs). Word raises no event while the user
    /// types, so while the checker listens, the paragraph at the caret is looked at every half second (as the older
    /// add-in bases did with their selection timer): a changed or new paragraph raises BlockChanged.
    /// </summary>
    public class WordDocumentWrapper : VirtualDocument, IEditorWrapper
    {
        /// <summary>Longer documents slow Word down when checked as they are typed.</summary>
        private const int MaxRealtimeLength = 150000;

        private readonly ManagedDocument _document;
        private readonly IOverlaidWindow _window;
        private readonly bool _isOutlook;
        private readonly DispatcherTimer _editTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        private EventHandler<IDocumentBlock> _blockChanged;
        private IDocumentBlock _caretBlock;
        private string _caretText;

        public WordDocumentWrapper(IDocument document, IOverlaidWindow window, bool isOutlook)
            : base(true)
        {
            _document = (ManagedDocument)document;
            _window = window;
            _isOutlook = isOutlook;
            _editTimer.Tick += OnEditTimerTick;
        }

        public event EventHandler<bool> OnAllBlocksChecked;

        public event EventHandler<IDocumentBlock> BlockChanged
        {
            add
            {
                _blockChanged += value;
                _editTimer.Start();
            }
            remove
            {
                _blockChanged -= value;
                if (_blockChanged == null)
                {
                    _editTimer.Stop();
                }
            }
        }

        public event EventHandler<IReadOnlyList<IDocumentBlock>> VisibleBlocksChanged;

        public bool TooLongForRealtime()
        {
            using (var content = _document.Content)
            {
                return content.End > MaxRealtimeLength;
            }
        }

        public IReadOnlyList<IDocumentBlock> GetBlocks()
        {
            lock (Blocks)
            {
                CleanBlocks();
                var kept = new HashSet<IDocumentBlock>();
                using (var paragraphs = _document.Paragraphs)
                {
                    foreach (var paragraph in paragraphs)
                    {
                        using (paragraph)
                        using (var range = paragraph.Range)
                        {
                            var block = FindBlock(range.Start, range.End);
                            if (block == null)
                            {
                                if (range.End - range.Start <= 1)
                                {
                                    continue;
                                }
                                block = new WordParagraphBlock(range.Duplicate());
                                InsertParagraph(block);
                            }
                            kept.Add(block);
                        }
                    }
                }

                foreach (var gone in Blocks.Where(x => !kept.Contains(x)).ToList())
                {
                    gone.Dispose();
                }
                Blocks.Sort((x, y) => ((WordParagraphBlock)x).Range.Start.CompareTo(((WordParagraphBlock)y).Range.Start));
                return Blocks.ToList();
            }
        }

        public IDocumentBlock GetBlock(IOfficeRange range)
        {
            var position = range.GetStart();
            return GetBlocks().FirstOrDefault(x =>
            {
                x.GetEndpoints(out var start, out var end);
                return position >= start && position < end;
            });
        }

        public IDocumentRange GetDocumentRange(IDocumentBlock block)
        {
            return block is WordParagraphBlock paragraph && !paragraph.IsDisposed ? paragraph : null;
        }

        public void NotifyAllBlocksChecked(bool cancelled)
        {
            OnAllBlocksChecked?.Invoke(this, cancelled);
        }

        private void OnEditTimerTick(object sender, EventArgs e)
        {
            var last = _caretBlock;
            var lastText = _caretText;
            _caretBlock = GetCaretBlock(out var isNew);
            _caretText = _caretBlock?.GetInfo().Text;
            if (last != null && !last.IsDisposed && (last == _caretBlock ? _caretText : last.GetInfo().Text) != lastText)
            {
                _blockChanged?.Invoke(this, last);
            }
            if (isNew)
            {
                _blockChanged?.Invoke(this, _caretBlock);
            }
        }

        /// <summary>The block of the paragraph at the caret; new when that paragraph only now got text.</summary>
        private IDocumentBlock GetCaretBlock(out bool isNew)
        {
            isNew = false;
            using (var window = _document.ActiveWindow)
            using (var selection = window?.Selection)
            using (var paragraphs = selection?.Paragraphs)
            using (var paragraph = paragraphs?.First)
            using (var range = paragraph?.Range)
            {
                if (range == null)
                {
                    return null;
                }
                int start = range.Start, end = range.End;
                WordParagraphBlock block;
                lock (Blocks)
                {
                    block = FindBlock(start, end);
                }
                if (block != null || end - start <= 1)
                {
                    return block;
                }
                block = GetBlocks().OfType<WordParagraphBlock>().FirstOrDefault(x => x.Range.Start == start);
                isNew = block != null;
                return block;
            }
        }

        /// <summary>
        /// The block of a paragraph: the one over exactly that paragraph, else one starting there whose paragraph
        /// was split or joined (its range is set to the paragraph, and its text will differ from the checked one).
        /// </summary>
        private WordParagraphBlock FindBlock(int start, int end)
        {
            var blocks = Blocks.OfType<WordParagraphBlock>().Where(x => !x.IsDisposed).ToList();
            var block = blocks.FirstOrDefault(x => x.Range.Start == start && x.Range.End == end)
                        ?? blocks.FirstOrDefault(x => x.Range.Start == start);
            if (block != null && block.Range.End != end)
            {
                block.Range.End = end;
            }
            return block;
        }
    }
}
