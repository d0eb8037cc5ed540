using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HostStandIns.Word;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Realtime.Scores;
using MelmeFen.Rephrase;
using MelmeFen.UserInteractions;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.WordHighlights;
using PRITENOTextObjectModel;
using SdkServer;
using WordRange = MelmeFen.WordHighlights.WordRange;
using Xunit;

namespace BrideDor.Tests
{
    public class TagsAndHighlightsTests
    {
        // Paragraphs: [0, 11) "First one.\r", [11, 12) "\r" (empty), [12, 38) "Me and him goes there ok.\r".
        private const string Text = "First one.\r\rMe and him goes there ok.";

        /// <summary>
        /// The end is inclusive: "goes" at 11 gives 11 + 4 - 1 = 14. Each tag gets a fresh id from
        /// a new Guid.
        /// </summary>
        private static ExtendedDocTag Tag(string text, int start, params string[] suggestions)
        {
            return new ExtendedDocTag(text, start, start + text.Length - 1, "grammar", null, "grammargrammar", "", "", suggestions.ToList(),
                "", System.Guid.NewGuid().ToString(), false, null, null, "Grammar", null, null, null, false, "1");
        }

        private static (ManagedDocument doc, HighlightTagCache cache, List<DocTagViewModel> tags) Show(params ExtendedDocTag[] tags)
        {
            var app = WordApplication.WithDocument(Text);
            var doc = new ManagedDocument(app.ActiveDocument, false, "");
            var wrapper = new WordDocumentWrapper(doc, null, false);
            // Index 1 is "Me and him goes there ok.", since the empty paragraph gives no block.
            var block = wrapper.GetBlocks()[1];
            var cache = new HighlightTagCache(null, null, false);
            var text = block.GetInfo().Text;
            var shown = cache.ApplyHighlights(wrapper.GetDocumentRange(block), tags, text, true, new Dictionary<string, ApiTextStat>(), null, null);
            return (doc, cache, shown);
        }

        [Fact]
        public void WrapperHandsTheCheckerTheNonEmptyParagraphsAndFollowsASplit()
        {
            var app = WordApplication.WithDocument(Text);
            using var doc = new ManagedDocument(app.ActiveDocument, false, "");
            var wrapper = new WordDocumentWrapper(doc, null, false);

            var blocks = wrapper.GetBlocks();
            Assert.Equal(new[] { "First one.", "Me and him goes there ok." }, blocks.Select(x => x.GetInfo().Text));

            using (var range = doc.Range(2, 2))
            {
                range.Text = "\r";
            }
            var after = wrapper.GetBlocks();
            // A paragraph mark typed at offset 2 splits the first block into "Fi" and "rst one.".
            Assert.Equal(new[] { "Fi", "rst one.", "Me and him goes there ok." }, after.Select(x => x.GetInfo().Text));
            // The untouched paragraph keeps the same block object across the split.
            Assert.Same(blocks[1], after[2]);
        }

        [Fact]
        public void AcceptingASuggestionReplacesTheTagsCharactersAndShiftsLaterTags()
        {
            // Within the block, "goes" starts at 11 and "ok" at 22, after "Me and him " and "Me
            // and him goes there ".
            var (doc, cache, tags) = Show(Tag("goes", 11, "go"), Tag("ok", 22, "okay"));
            var first = tags[0];
            var later = tags[1];

            first.Suggestions[0].Accept();

            using (var content = doc.Content)
            {
                Assert.Equal("First one.\r\rMe and him go there ok.\r", content.Text);
            }
            // Once accepted, the tag is disposed and only the later tag stays visible in the
            // cache.
            Assert.True(first.IsDisposed);
            Assert.Equal("ok", later.Range.GetText(false));
            // Replacing the four characters of "goes" with two moves "ok" from 22 to 20 in the
            // block, which is 12 + 20 in the document.
            Assert.Equal(12 + 20, later.Range.GetStart());
            Assert.Equal(20, later.StartPos);
            Assert.Equal(new[] { later }, cache.CurrentVisibleTags);
        }

        [Fact]
        public void IgnoringATagHidesItAndLeavesTheText()
        {
            var (doc, cache, tags) = Show(Tag("goes", 11, "go"), Tag("ok", 22, "okay"));

            tags[0].Ignore(false);

            // Ignoring unmarks only that tag's range and removes it from the visible tags; the
            // document text stays as it was.
            Assert.False(((WordRange)tags[0].Range).IsMarked);
            Assert.True(((WordRange)tags[1].Range).IsMarked);
            Assert.Equal(new[] { tags[1] }, cache.CurrentVisibleTags);
            using (var content = doc.Content)
            {
                Assert.Equal("First one.\r\rMe and him goes there ok.\r", content.Text);
            }
        }

        [Fact]
        public void ATagsRangeIsMeasuredLineByLineInTheWordWindowsLayout()
        {
            // The second paragraph wraps after "onto " (60 characters to a line); the first line is scrolled away, and the
            // last paragraph lies below the lines the window shows.
            var app = WordApplication.WithDocument("Title.\rThe checker underlines words that wrap from one line onto the next line here."
                                                   + string.Concat(Enumerable.Repeat("\rLine.", WordWindow.LinesShown)) + "\rFar away.");
            var wrapper = new WordDocumentWrapper(new ManagedDocument(app.ActiveDocument, false, ""), null, false);
            var blocks = wrapper.GetBlocks();
            DocTagViewModel TagOf(IDocumentBlock block, ExtendedDocTag shown) => new HighlightTagCache(null, null, false).ApplyHighlights(
                wrapper.GetDocumentRange(block), new[] { shown }, block.GetInfo().Text, true, new Dictionary<string, ApiTextStat>(), null, null)[0];
            // "onto" starts at 53 of the wrapping paragraph, so five characters fit before the
            // 60-character line ends and "the next" moves to the following line.
            var tag = TagOf(blocks[1], Tag("onto the next", 53));
            var far = TagOf(blocks[blocks.Count - 1], Tag("away", 4));
            var window = (WordWindow)app.ActiveWindow;
            // Scrolls the "Title." line away, so the wrapping paragraph's first line is the
            // window's top line.
            window.ScrollLine = 1;

            // Positions are measured from the window's text origin at scale 1, so they come out
            // relative to the text area.
            foreach (var measured in new[] { tag, far })
                ((WordRange)measured.Range).UpdatePositions(window, new System.Windows.Point(WordWindow.TextLeft, WordWindow.TextTop), new System.Windows.Vector(1, 1));

            Assert.Equal(new[] { new System.Windows.Rect(53 * 8, 0, 5 * 8, 20), new System.Windows.Rect(0, 20, 8 * 8, 20) }, tag.Range.Positions.Select(p => p.Position));
            // The last paragraph lies below the shown lines, so it gets no positions.
            Assert.Empty(far.Range.Positions);
        }

        // The realtime check of a Word document as the add-in runs it against the server stand-in: the checker sends each
        // paragraph through part 001's realtime API and shows the tags (and keeps the statistics) in the tag cache.
        internal static async Task<HighlightTagCache> CheckedInRealtime(ApiServer server, string text, IUserInteractions interactions = null)
        {
            BrideDorTests.EnsureMainThread();
            // Clears the shared IoC container before Configure registers the Word services, so
            // registrations from earlier tests don't carry over.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Reset();
            Configuration.Configure(isOutlook: false);
            var session = server.AddSession("writer");
            BrideDorTests.PointSettingsAt(server.BaseUrl, session.Id, session.Name);
            // RealtimeApi is internal to the add-in assembly, so it is made by reflection with the
            // two constructor arguments null and false.
            var api = (IRealtimeApi)Activator.CreateInstance(typeof(PritenoSettings).Assembly.GetType("BrideDor.Realtime.RealtimeApi"), null, false);
            var doc = new ManagedDocument(WordApplication.WithDocument(text).ActiveDocument, false, "");
            var cache = new HighlightTagCache(null, interactions, false);
            var checker = new RealtimeGrammarChecker(new WordDocumentWrapper(doc, null, false), "", cache, api);
            var checkedAll = new TaskCompletionSource<bool>();
            // Subscribed before Start and Check so an early empty queue is not missed;
            // TrySetResult tolerates the event firing again.
            checker.OnQueueEmpty += (s, e) => checkedAll.TrySetResult(true);
            checker.Start();
            checker.Check(initial: true);
            // Waits at most five seconds and returns the cache either way; a tag that never
            // arrived then fails the caller's own assertions.
            await Task.WhenAny(checkedAll.Task, Task.Delay(5000));
            return cache;
        }

        [Fact]
        public async Task ATagOfTheRealtimeCheckOpensTheHelpArticleOfItsRule()
        {
            using var server = new ApiServer().Start();
            var popups = new WritingJobsTests.Interactions();
            var cache = await CheckedInRealtime(server, "The cat sat on on the mat.", popups);
            // The repeated "on" is meant to yield a tag with help id doubledword; First throws if
            // none came back.
            var tag = cache.GetCurrentTagsUnordered().First(t => t.HelpId == "doubledword");

            Assert.True(tag.IsHelpAvailable);
            tag.HelpCommand.Execute(null);
            var help = await Task.WhenAny(popups.Help.Task, Task.Delay(5000)) == popups.Help.Task ? popups.Help.Task.Result : null;
            // Settings are pointed back at nothing before the assertions, so a failing assertion
            // does not leave them on this server.
            BrideDorTests.PointSettingsAt(null, null, null);

            Assert.Equal("Doubled word", help?.Title);
            // The help popup must be shown on the TaskRunner's dispatcher thread.
            Assert.Same(MelmeFen.Utils.TaskRunner.Instance.Dispatcher.Thread, popups.HelpThread);
            Assert.Contains("twice in a row", help.Html);
        }
    }
}
