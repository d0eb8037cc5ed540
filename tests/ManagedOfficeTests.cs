/*
 * Tests the managed Word wrappers against a document built from Text: the \Para bookmark, range
 * and selection text, how ranges move after an edit, and DispatcherTaskRunner running work inline.
 * Each test builds its own document, so edits in one test do not reach the others. Positions are
 * offsets into Text, where each "\r" counts as one character. Wrappers are disposable and are
 * released by using blocks.
 */
using HostStandIns.Word;
using ManagedOffice;
using PRITENOTextObjectModel;
using Xunit;

namespace BrideDor.Tests
{
    public class ManagedOfficeTests
    {
        // Paragraphs: [0, 11) "First one.\r", [11, 29) "Second paragraph.\r", [29, 36) "Third.\r".
        private const string Text = "First one.\rSecond paragraph.\rThird.";

        [Fact]
        public void ParaBookmarkKeptByTheCallerGivesTheEndOfTheCaretsParagraph()
        {
            var app = WordApplication.WithDocument(Text);
            using var doc = new ManagedDocument(app.ActiveDocument, false, "");
            ManagedBookmark para;
            using (var bookmarks = doc.Bookmarks)
            {
                // The bookmark is fetched once and outlives the disposed collection. The asserts
                // below show that its End follows the caret at the time it is read, so it is
                // disposed on its own afterwards.
                para = bookmarks[@"\Para"];
            }

            using (var window = doc.ActiveWindow)
            using (var selection = window.Selection)
            {
                // Offset 15 lies in "Second paragraph.\r" [11, 29), so the paragraph ends at 29.
                // Offset 3 in the next step lies in [0, 11), which gives 11.
                selection.ManagedObject.SetRange(15, 15);
                Assert.Equal(29, para.End);

                selection.ManagedObject.SetRange(3, 3);
                Assert.Equal(11, para.End);
            }

            para.Dispose();
        }

        [Fact]
        public void RangeAndSelectionTextIsTheDocumentTextBetweenTheirEnds()
        {
            var app = WordApplication.WithDocument(Text);
            using var doc = new ManagedDocument(app.ActiveDocument, false, "");
            // The end is exclusive: 11 to 17 is the six characters "Second".
            using (var range = doc.Range(11, 17))
            {
                Assert.Equal("Second", range.Text);
            }

            using var selection = new ManagedApplication(app, false).Selection;
            // "Second " spans 11 to 18, so 18 to 28 is the ten characters "paragraph.".
            selection.ManagedObject.SetRange(18, 28);
            using (var range = selection.Range)
            {
                Assert.Equal("paragraph.", range.Text);
                // The text read through the IRange interface must match what the selection itself
                // reports.
                Assert.Equal(selection.Text, ((IRange)range).Text);
            }
        }

        [Fact]
        public void EditThroughARangeShiftsTheRangesAfterIt()
        {
            var app = WordApplication.WithDocument(Text);
            using var doc = new ManagedDocument(app.ActiveDocument, false, "");
            using var first = doc.Range(0, 5);
            using var later = doc.Range(11, 17);

            // Writing the three characters "1st" over the five of "First" makes the document 2
            // shorter. The later range moves from 11–17 to 9–15 and still covers "Second".
            first.Text = "1st";

            Assert.Equal(9, later.Start);
            Assert.Equal(15, later.End);
            Assert.Equal("Second", later.Text);
            // The first range now ends at 3, before the later one's start at 9.
            Assert.True(first.CompareEndpoints(RangeEndpoint.End, later, RangeEndpoint.Start) < 0);
            Assert.True(later.CompareEndpoints(RangeEndpoint.Start, first, RangeEndpoint.Start) > 0);
        }

        [Fact]
        public void TextRunnerRunsWorkAtOnceOnItsOwnThread()
        {
            // Callers on Word's thread block on InvokeAsync(...).GetAwaiter().GetResult(); queued work would never run.
            var runner = DispatcherTaskRunner.ForCurrentThread;
            // The task is checked as completed right after the call, so the delegate must have run
            // synchronously before InvokeAsync returned.
            var result = runner.InvokeAsync(() => 42);

            Assert.True(result.IsCompleted);
            Assert.Equal(42, result.Result);
        }
    }
}
