using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelmeFen.Realtime;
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
