using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Realtime.Scores;
using MelmeFen.ViewModels.Tags;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// Checks an editor's paragraphs in the background through the realtime API and shows their tags in the tag cache.
    /// The writing style and document type are the document's settings; when they change, the document is checked again.
    /// </summary>
    public class RealtimeGrammarChecker : AbstractBlockChecker
    {
        private readonly IEditorWrapper _editor;
        private readonly string _documentName;
        private readonly HighlightTagCache _tagCache;
        private readonly IRealtimeApi _api;
        private readonly IDocumentSettings _settings;
        private readonly Dictionary<IDocumentBlock, List<DocTagViewModel>> _shown = new Dictionary<IDocumentBlock, List<DocTagViewModel>>();

        public RealtimeGrammarChecker(IEditorWrapper editor, string documentName, HighlightTagCache tagCache, IRealtimeApi api, IDocumentSettings settings = null)
        {
            _editor = editor;
            _documentName = documentName;
            _tagCache = tagCache;
            _api = api;
            _api.OnConnectionStatusChanged += ApiConnectionStatusChanged;
            _editor.BlockChanged += EditorBlockChanged;
            _editor.BlockRemoved += EditorBlockRemoved;
            _editor.VisibleBlocksChanged += EditorVisibleBlocksChanged;
            _settings = settings;
            if (_settings != null)
            {
                TakeSettings();
                _settings.Changed += SettingsChanged;
            }
        }

        public ApiStyleEnum WritingStyle { get; set; } = ApiStyleEnum.Academic;

        public long? DocumentType { get; set; }

        public ApiLanguageEnum Language { get; set; } = ApiLanguageEnum.En;

        /// <summary>Queues the block of a range whose text changed.</summary>
        public void AddQueuedChanged(IOfficeRange range, BlockPriority priority = BlockPriority.NormalPriority)
        {
            var block = _editor.GetBlock(range);
            if (block != null)
            {
                Enqueue(block, priority);
            }
        }

        protected override IReadOnlyList<IDocumentBlock> GetBlocks() => _editor.GetBlocks();

        protected override Task<CheckResult> CheckTextAsync(string text, bool heavyGrammar, ApiTextFormatting[] formatting)
        {
            return _api.CheckAsync(text, heavyGrammar, formatting, WritingStyle, DocumentType, Language);
        }

        protected override async Task ApplyTagsAsync(IDocumentBlock block, string text, IExtendedDocTag[] tags, Dictionary<string, ApiTextStat> stats)
        {
            RemoveTags(block);
            var range = _editor.GetDocumentRange(block);
            if (range != null)
            {
                _shown[block] = await _tagCache.ApplyHighlightsAsync(range, tags, text, true, stats, null, _api);
            }
        }

        protected override void RemoveTags(IDocumentBlock block)
        {
            if (_shown.TryGetValue(block, out var shown))
            {
                _shown.Remove(block);
                foreach (var tag in shown)
                {
                    _tagCache.Remove(tag);
                }
            }
        }

        protected override void AllBlocksChecked(bool cancelled)
        {
            _editor.NotifyAllBlocksChecked(cancelled);
        }

        private void ApiConnectionStatusChanged(object sender, ConnectionStatus status)
        {
            RaiseConnectionStatusChanged(status);
        }

        private void EditorBlockChanged(object sender, IDocumentBlock block)
        {
            Enqueue(block, BlockPriority.NormalPriority);
            ProcessQueuedChanges();
        }

        private void TakeSettings()
        {
            WritingStyle = _settings.WritingStyle;
            DocumentType = _settings.DocumentType;
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            TakeSettings();
            Check(initial: true);
        }

        private void EditorBlockRemoved(object sender, IDocumentBlock block)
        {
            BlockRemoved(block);
        }

        private void EditorVisibleBlocksChanged(object sender, IReadOnlyList<IDocumentBlock> blocks)
        {
            SetVisibleBlocks(blocks);
            ProcessQueuedChanges();
        }

        public override void Dispose()
        {
            _api.OnConnectionStatusChanged -= ApiConnectionStatusChanged;
            _editor.BlockChanged -= EditorBlockChanged;
            _editor.BlockRemoved -= EditorBlockRemoved;
            _editor.VisibleBlocksChanged -= EditorVisibleBlocksChanged;
            if (_settings != null)
            {
                _settings.Changed -= SettingsChanged;
            }
            _api.CancelPendingRequests();
            base.Dispose();
        }
    }
}
