using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HostStandIns.Word;
using ManagedOffice;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using MelmeFen.WordHighlights;
using PRITENOServiceShared;
using Xunit;

namespace BrideDor.Tests
{
    public class RealtimeTests
    {
        [Fact]
        public void OffsetsOverTextInsertedIntoTheFullTextStartAfterItAndEndBeforeIt()
        {
            var map = new TextOffsetMap("See note[1] here", "See note here");

            Assert.Equal(11, map.GetOffsetInFullStringForStart(8));
            Assert.Equal(8, map.GetOffsetInFullStringForEnd(8));
            Assert.Equal(8, map.GetOffsetInReducedString(11));
        }

        [Fact]
        public void OffsetsOverReplacedTextTakeTheStartAndTheEndOfTheReplacement()
        {
            var map = new TextOffsetMap("The cat [field] sat down", "The cat X sat down");

            Assert.Equal(8, map.GetOffsetInFullStringForStart(8));
            Assert.Equal(15, map.GetOffsetInFullStringForEnd(9));
        }

        [Fact]
        public async Task RemovingATagFromTheCacheRemovesEveryTagWithItsHashInEveryParagraph()
        {
            var cache = new TagsCache();
            var first = Tag("teh", 4, 6, "grammarspelling", "h1");
            var second = Tag("teh", 0, 2, "grammarspelling", "h1");
            var other = Tag("wich", 8, 11, "grammarspelling", "h2");
            cache.Set("One teh two wich", TagType.Light, Result(first, other));
            cache.Set("teh end", TagType.Light, Result(second));
            cache.Set("pending", TagType.Heavy, new TaskCompletionSource<TagResult>().Task);
            await WaitFulfilled(cache, "One teh two wich", "teh end");

            cache.RemoveFromCache(first);
            cache.RemovePending();

            Assert.Equal(new[] { other }, (await cache.Get("One teh two wich", TagType.Light)).Tags);
            Assert.Empty((await cache.Get("teh end", TagType.Light)).Tags);
            Assert.False(cache.Has("pending", TagType.Heavy));
        }

        [Fact]
        public async Task RemovingSimilarTagsMatchesTheWordCaseInsensitivelyWithinTheSameCategory()
        {
            var cache = new TagsCache();
            var tag = Tag("Colour", 0, 5, "spelling", "a");
            var same = Tag("colour", 4, 9, "spelling", "b");
            var otherCategory = Tag("colour", 4, 9, "style", "c");
            cache.Set("Colour", TagType.Light, Result(tag));
            cache.Set("Our colour", TagType.Light, Result(same, otherCategory));
            await WaitFulfilled(cache, "Colour", "Our colour");

            cache.RemoveSimilarFromCache(tag);

            Assert.Empty((await cache.Get("Colour", TagType.Light)).Tags);
            Assert.Equal(new[] { otherCategory }, (await cache.Get("Our colour", TagType.Light)).Tags);
        }

        [Fact]
        public async Task RemovingATagFromTheCacheSkipsAParagraphWhoseCheckFailed()
        {
            var cache = new TagsCache();
            var tag = Tag("teh", 0, 2, "grammarspelling", "h1");
            cache.Set("teh end", TagType.Light, Result(tag));
            cache.Set("failed", TagType.Light, Task.FromResult<TagResult>(null));
            await WaitFulfilled(cache, "teh end", "failed");

            cache.RemoveFromCache(tag);

            Assert.Empty((await cache.Get("teh end", TagType.Light)).Tags);
        }

        [Fact]
        public void CleaningTheVirtualDocumentDropsDeadAndDuplicateBlocks()
        {
            var doc = new TestDocument();
            var live = new TestBlock(0, 10);
            var duplicate = new TestBlock(0, 10);
            var dead = new TestBlock(-1, -1);
            var removed = new List<IDocumentBlock>();
            doc.BlockRemoved += (s, b) => removed.Add(b);
            doc.InsertParagraph(duplicate);
            doc.InsertParagraph(dead);
            doc.InsertParagraph(live);

            Assert.True(doc.CleanBlocks());

            Assert.Equal(1, doc.Count);
            Assert.Equal(new IDocumentBlock[] { dead, duplicate }, removed);
            Assert.True(dead.IsDisposed && duplicate.IsDisposed && !live.IsDisposed);
        }

        [Fact]
        public async Task AParagraphEditedDuringItsCheckGetsTheTagsMovedWithTheTextAndIsCheckedAgain()
        {
            var block = new TestBlock(0, 20) { Text = "Thsi is teh end." };
            var checker = new TestChecker(block);
            checker.Start();
            checker.Check(initial: true);
            await checker.ProcessQueuedChangesAsync();
            Assert.Equal(new[] { 8 }, checker.Shown[block].Select(t => t.StartPos));

            checker.OnCheck = text => block.Text = "Oh, " + block.Text;
            block.Text = "Thsi is teh end!";
            checker.MarkBlockAsChanged(block);
            await checker.ProcessQueuedChangesAsync();

            Assert.Equal(new[] { "Thsi is teh end.", "Thsi is teh end!", "Oh, Thsi is teh end!" }, checker.Checked);
            Assert.Equal(new[] { 12 }, checker.Applied[1].Select(t => t.StartPos));
            Assert.Equal(new[] { 12 }, checker.Shown[block].Select(t => t.StartPos));
            Assert.Equal(14, checker.Shown[block][0].EndPos);
        }

        [Fact]
        public async Task ADeletedParagraphDropsItsTagsAndAFailedCheckKeepsTheShownOnesUntilRetried()
        {
            var first = new TestBlock(0, 10) { Text = "teh one" };
            var second = new TestBlock(10, 20) { Text = "teh two" };
            var checker = new TestChecker(first, second);
            checker.Start();
            checker.Check(initial: true);
            await checker.ProcessQueuedChangesAsync();

            checker.Blocks.Remove(second);
            checker.Fail = true;
            first.Text = "teh one!";
            checker.Check(initial: false);
            await checker.ProcessQueuedChangesAsync();

            Assert.False(checker.Shown.ContainsKey(second));
            Assert.Single(checker.Shown[first]);
            checker.Fail = false;
            checker.Check(initial: false);
            await checker.ProcessQueuedChangesAsync();
            Assert.Equal("teh one!", checker.Checked.Last());
        }

        [Fact]
        public async Task AParagraphTypedIntoInWordIsCheckedAgainWithoutASelectionChange()
        {
            BrideDorTests.EnsureMainThread();
            var api = new RecordingApi();
            var app = WordApplication.WithDocument("One teh.\rTwo.");
            app.Selection.SetRange(8, 8);
            await TaskRunner.Instance.RunInWordMainThreadAsync(() => Checker(app, api, null).Check(initial: true));
            Thread.Sleep(700);

            await TaskRunner.Instance.RunInWordMainThreadAsync(() => app.Selection.TypeText(" Ok."));

            for (var waited = 0; waited < 3000 && api.Checked.Count < 3; waited += 100)
            {
                await Task.Delay(100);
            }
            Assert.Equal(new[] { "One teh.", "Two.", "One teh. Ok." }, api.Checked.Select(x => x.Text));
        }

        [Fact]
        public void ACheckCarriesTheDocumentsStyleAndTypeAndAChangedTypeChecksAgain()
        {
            var api = new RecordingApi();
            var settings = new Settings { WritingStyle = (ApiStyleEnum)WritingStyleShared.Web, DocumentType = 5 };
            var checker = Checker(WordApplication.WithDocument("One teh."), api, settings);
            checker.Check(initial: true);

            settings.DocumentType = 7;
            settings.RaiseChanged();

            var web = (ApiStyleEnum)WritingStyleShared.Web;
            Assert.Equal(new[] { ("One teh.", web, (long?)5), ("One teh.", web, (long?)7) }, api.Checked);
        }

        [Fact]
        public async Task ABlockQueuedWhilePausedIsCheckedOnResume()
        {
            var block = new TestBlock(0, 10) { Text = "teh one" };
            var checker = new TestChecker(block);
            checker.Start();
            checker.Check(initial: true);
            await checker.ProcessQueuedChangesAsync();

            checker.Pause();
            block.Text = "teh one!";
            checker.Check(initial: false);
            Assert.Equal(new[] { "teh one" }, checker.Checked);
            checker.Start();

            Assert.Equal(new[] { "teh one", "teh one!" }, checker.Checked);
        }

        private static RealtimeGrammarChecker Checker(WordApplication app, IRealtimeApi api, IDocumentSettings settings)
        {
            var wrapper = new WordDocumentWrapper(new ManagedDocument(app.ActiveDocument, false), null, false);
            var checker = new RealtimeGrammarChecker(wrapper, "doc", new HighlightTagCache(null, null, false), api, settings);
            checker.Start();
            return checker;
        }

        private class Settings : IDocumentSettings
        {
            public event EventHandler Changed;
            public ApiStyleEnum WritingStyle { get; set; }
            public long? DocumentType { get; set; }
            public void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Answers every check with no tags and keeps the paragraph, style and type of each light check.</summary>
        private class RecordingApi : IRealtimeApi
        {
            public List<(string Text, ApiStyleEnum Style, long? Type)> Checked { get; } = new List<(string, ApiStyleEnum, long?)>();
            public event EventHandler<ConnectionStatus> OnConnectionStatusChanged { add { } remove { } }

            public Task<CheckResult> CheckAsync(string paragraph, bool heavyGrammar, ApiTextFormatting[] formatting, ApiStyleEnum style, long? documentType, ApiLanguageEnum language)
            {
                if (!heavyGrammar)
                {
                    Checked.Add((paragraph, style, documentType));
                }
                return Task.FromResult(new CheckResult { Tags = new IExtendedDocTag[0] });
            }

            public void CancelPendingRequests() { }
            public HelpPageViewModel GetHelpForError(long tagHelpId) => null;
            public void GetHelpForErrorQueued(long helpId, Action<HelpPageViewModel> callback) { }
            public Task AddIgnorePatternAsync(string report, string category, string subCat, string term, string tagHelpId) => Task.CompletedTask;
            public void SendUserAction(ApiActionTypeEnum editActionType, string category, string text, string suggestedText, string tagHelpId, string tagReport,
                int? suggestionIndex, bool? alsoMoveNext, ApiActionSourceEnum? actionSource, long? documentTypeId, bool? premiumSuggestion = null, bool? hiddenSuggestion = null) { }
            public Task IgnoreTagAsync(IExtendedDocTag tag) => Task.CompletedTask;
            public void Dispose() { }
        }

        internal static IExtendedDocTag Tag(string text, int start, int end, string category, string hashId) =>
            new ExtendedDocTag(text, start, end, "grammar", null, category, null, null, new List<string>(), null,
                Guid.NewGuid().ToString(), false, null, null, null, null, null, null, false, hashId);

        private static Task<TagResult> Result(params IExtendedDocTag[] tags) =>
            Task.FromResult(new TagResult(tags.ToList(), new Dictionary<string, MelmeFen.Realtime.Scores.ApiTextStat>()));

        private static async Task WaitFulfilled(TagsCache cache, params string[] keys)
        {
            // The cache marks an entry fulfilled in a continuation of its task.
            await Task.WhenAll(keys.Select(k => cache.Get(k, TagType.Light)));
            await Task.Delay(100);
        }

        private class TestChecker : AbstractBlockChecker
        {
            public TestChecker(params TestBlock[] blocks)
            {
                Blocks = blocks.ToList<IDocumentBlock>();
            }

            public List<IDocumentBlock> Blocks { get; }
            public List<string> Checked { get; } = new List<string>();
            public List<IExtendedDocTag[]> Applied { get; } = new List<IExtendedDocTag[]>();
            public Dictionary<IDocumentBlock, IExtendedDocTag[]> Shown { get; } = new Dictionary<IDocumentBlock, IExtendedDocTag[]>();
            public Action<string> OnCheck { get; set; }
            public bool Fail { get; set; }

            protected override IReadOnlyList<IDocumentBlock> GetBlocks() => Blocks;

            protected override Task<CheckResult> CheckTextAsync(string text, bool heavyGrammar, MelmeFen.Realtime.ApiClasses.ApiTextFormatting[] formatting)
            {
                if (heavyGrammar)
                {
                    return Task.FromResult(Fail ? null : new CheckResult { Tags = new IExtendedDocTag[0] });
                }
                Checked.Add(text);
                var onCheck = OnCheck;
                OnCheck = null;
                onCheck?.Invoke(text);
                var at = text.IndexOf("teh", StringComparison.Ordinal);
                return Task.FromResult(Fail ? null : new CheckResult { Tags = new[] { Tag("teh", at, at + 2, "grammarspelling", null) } });
            }

            protected override Task ApplyTagsAsync(IDocumentBlock block, string text, IExtendedDocTag[] tags, Dictionary<string, MelmeFen.Realtime.Scores.ApiTextStat> stats)
            {
                Applied.Add(tags);
                Shown[block] = tags;
                return Task.CompletedTask;
            }

            protected override void RemoveTags(IDocumentBlock block) => Shown.Remove(block);
        }

        private class TestDocument : VirtualDocument
        {
            public TestDocument() : base(true)
            {
            }
        }

        internal class TestBlock : IDocumentBlock
        {
            private readonly int _start;
            private readonly int _end;

            public TestBlock(int start, int end)
            {
                _start = start;
                _end = end;
            }

            public event EventHandler Disposed;

            public bool IsDisposed { get; private set; }

            public bool IsEmpty => _end <= _start;

            public string Text { get; set; } = "";

            public void GetEndpoints(out int start, out int end)
            {
                start = _start;
                end = _end;
            }

            public void SetList(IDocumentList list)
            {
            }

            public DocumentBlockInfo GetInfo() => new DocumentBlockInfo(Text, new MelmeFen.Realtime.ApiClasses.ApiTextFormatting[0]);

            public void Dispose()
            {
                IsDisposed = true;
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
