using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Realtime.Scores;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// Checks the blocks of a document paragraph by paragraph: a block whose text changed is sent for checking
    /// (light and heavy grammar), answers are cached by paragraph text, and tags that come back after the text
    /// moved on are mapped onto the current text.
    /// </summary>
    public abstract class AbstractBlockChecker : AbstractCheckQueue, INotifyPropertyChanged
    {
        private readonly TagsCache _cache = new TagsCache();
        private readonly Dictionary<IDocumentBlock, string> _checkedText = new Dictionary<IDocumentBlock, string>();
        private bool _isDocumentEmpty;
        private bool _passRunning;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<VisibleBlocksChangedEventArgs> VisibleBlocksChanged;

        public event EventHandler<ConnectionStatus> OnConnectionStatusChanged;

        public bool IsDocumentEmpty
        {
            get => _isDocumentEmpty;
            private set
            {
                if (_isDocumentEmpty == value) return;
                _isDocumentEmpty = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDocumentEmpty)));
            }
        }

        /// <summary>
        /// Queues every block of the document whose tags don't match its text; an initial check queues all of them
        /// and asks again for answers given before. Tags of blocks that left the document are dropped.
        /// </summary>
        public void Check(bool initial)
        {
            var blocks = GetBlocks();
            foreach (var gone in _checkedText.Keys.Except(blocks).ToList())
            {
                BlockRemoved(gone);
            }
            if (initial)
            {
                _checkedText.Clear();
                _cache.Clear();
            }

            IsDocumentEmpty = blocks.All(x => string.IsNullOrWhiteSpace(x.GetInfo().Text));
            foreach (var block in blocks)
            {
                if (!_checkedText.TryGetValue(block, out var text) || text != block.GetInfo().Text)
                {
                    Enqueue(block, BlockPriority.NormalPriority);
                }
            }

            _passRunning = true;
            ProcessQueuedChanges();
        }

        public void MarkBlockAsChanged(IDocumentBlock block)
        {
            _checkedText.Remove(block);
            Enqueue(block, BlockPriority.NormalPriority);
        }

        public void RemoveFromCache(IExtendedDocTag tag)
        {
            _cache.RemoveFromCache(tag);
        }

        public void RemoveSimilarFromCache(IExtendedDocTag tag)
        {
            _cache.RemoveSimilarFromCache(tag);
        }

        /// <summary>
        /// A block left the document: its tags go with it.
        /// </summary>
        protected void BlockRemoved(IDocumentBlock block)
        {
            Dequeue(block);
            if (_checkedText.Remove(block))
            {
                RemoveTags(block);
                RaiseReportsChanged();
            }
        }

        protected void SetVisibleBlocks(IReadOnlyList<IDocumentBlock> visibleBlocks)
        {
            VisibleBlocksChanged?.Invoke(this, new VisibleBlocksChangedEventArgs(visibleBlocks));
            foreach (var block in visibleBlocks.Reverse())
            {
                if (!_checkedText.TryGetValue(block, out var text) || text != block.GetInfo().Text)
                {
                    Enqueue(block, BlockPriority.HighPriority);
                }
            }
        }

        protected void RaiseConnectionStatusChanged(ConnectionStatus status)
        {
            OnConnectionStatusChanged?.Invoke(this, status);
        }

        /// <summary>The blocks of the document in order, brought up to date with its text.</summary>
        protected abstract IReadOnlyList<IDocumentBlock> GetBlocks();

        /// <summary>Sends a paragraph for checking; null when the check failed.</summary>
        protected abstract Task<CheckResult> CheckTextAsync(string text, bool heavyGrammar, ApiTextFormatting[] formatting);

        /// <summary>Shows the tags of a block, positioned in its current text.</summary>
        protected abstract Task ApplyTagsAsync(IDocumentBlock block, string text, IExtendedDocTag[] tags, Dictionary<string, ApiTextStat> stats);

        protected abstract void RemoveTags(IDocumentBlock block);

        /// <summary>Called when a pass over the queued blocks ends; cancelled when it was stopped or paused first.</summary>
        protected virtual void AllBlocksChecked(bool cancelled)
        {
        }

        protected override void QueueDrained()
        {
            if (_passRunning)
            {
                _passRunning = false;
                AllBlocksChecked(false);
            }
        }

        protected override async Task CheckBlockAsync(IDocumentBlock block)
        {
            if (block.IsDisposed)
            {
                BlockRemoved(block);
                return;
            }

            var info = block.GetInfo();
            var text = info.Text ?? "";
            if (_checkedText.TryGetValue(block, out var shown) && shown == text)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                _checkedText[block] = text;
                RemoveTags(block);
                return;
            }

            var light = GetOrCheck(text, TagType.Light, info.Formatting);
            var heavy = GetOrCheck(text, TagType.Heavy, info.Formatting);
            var results = await Task.WhenAll(light, heavy);
            if (results.Any(x => x == null))
            {
                // Failed: forget the answer so that the block is checked again, keep what is shown.
                _cache.Remove(text);
                return;
            }

            if (block.IsDisposed)
            {
                BlockRemoved(block);
                return;
            }

            var current = block.GetInfo().Text ?? "";
            var tags = results.SelectMany(x => x.Tags).ToArray();
            if (current != text)
            {
                tags = MapTags(tags, text, current);
                Enqueue(block, BlockPriority.NormalPriority);
            }

            Array.Sort(tags, (x, y) => x.StartPos != y.StartPos ? x.StartPos.CompareTo(y.StartPos) : TagUtils.TagPriorityComparer.Compare(x, y));
            tags = TagUtils.UpdateOverlappingLevels(TagUtils.RemoveCollidedTags(tags));

            // Mapped tags stand until the current text is checked: the block keeps counting as changed.
            _checkedText[block] = text;
            await ApplyTagsAsync(block, current, tags, results[0].Stats);
            RaiseReportsChanged();
        }

        private Task<TagResult> GetOrCheck(string text, TagType tagType, ApiTextFormatting[] formatting)
        {
            var pending = _cache.Get(text, tagType);
            if (pending == null)
            {
                pending = CheckAndWrapAsync(text, tagType == TagType.Heavy, formatting);
                _cache.Set(text, tagType, pending);
            }
            return pending;
        }

        private async Task<TagResult> CheckAndWrapAsync(string text, bool heavyGrammar, ApiTextFormatting[] formatting)
        {
            var result = await CheckTextAsync(text, heavyGrammar, formatting ?? new ApiTextFormatting[0]);
            if (result == null)
            {
                return null;
            }
            return new TagResult((result.Tags ?? new IExtendedDocTag[0]).ToList(),
                result.Stats?.ForDocument ?? new Dictionary<string, ApiTextStat>());
        }

        /// <summary>
        /// Moves tags found in the checked text onto the current text; a tag whose own text changed is dropped.
        /// </summary>
        internal static IExtendedDocTag[] MapTags(IEnumerable<IExtendedDocTag> tags, string checkedText, string currentText)
        {
            var map = new TextOffsetMap(currentText, checkedText);
            var result = new List<IExtendedDocTag>();
            foreach (var tag in tags.Where(x => !string.IsNullOrEmpty(x.Text)))
            {
                var start = map.GetOffsetInFullStringForStart(tag.StartPos);
                var end = map.GetOffsetInFullStringForEnd(tag.EndPos + 1) - 1;
                if (end < start || end >= currentText.Length || string.CompareOrdinal(currentText, start, tag.Text, 0, end - start + 1) != 0 || end - start + 1 != tag.Text.Length)
                {
                    continue;
                }
                var copy = tag.CreateCopy(tag.Text);
                copy.AdjustPositionOfUnderlyingTag(start, end);
                result.Add(copy);
            }
            return result.ToArray();
        }

        public override void Dispose()
        {
            if (_passRunning)
            {
                _passRunning = false;
                AllBlocksChecked(true);
            }
            base.Dispose();
            _cache.Clear();
        }
    }
}
