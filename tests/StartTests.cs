using System;
using System.Linq;
using System.Xml.Linq;
using BrideDor.ViewModels;
using HostStandIns.Outlook;
using HostStandIns.Word;
using ManagedOffice;
using Microsoft.Office.Core;
using MiviDor.MainRibbons;
using PRITENOUtils.Common.MainRibbonMnu;
using SyneDex.Project;
using SyneDex.Ribbons;
using Xunit;

namespace BrideDor.Tests
{
    public class StartTests : IDisposable
    {
        private readonly OutlookApplication _outlook = new OutlookApplication();

        /// <summary>
        /// Bare ribbon control for callbacks: Context carries the inspector or explorer the
        /// callback resolves, and Tag carries the report description that RunReport reads.
        /// </summary>
        private class Control : IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
            public string Tag { get; set; }
        }

        // The real manager; it only counts how often it looks for its view model (WPF, so none here).
        private class CountingManager : OutlookAnalysisManager
        {
            public CountingManager(ManagedDocument doc, ManagedWindow window, object owner) : base(doc, window, owner, null)
            {
            }

            public int Looked { get; private set; }

            /// <summary>
            /// Counts each read and returns null, so the selection test can tell which manager
            /// reacted without needing a view model.
            /// </summary>
            public override AnalysisViewModel VM
            {
                get
                {
                    Looked++;
                    return null;
                }
            }
        }

        public void Dispose() => OutlookWindowManager.Current.Shutdown();

        /// <summary>
        /// Without a factory, each window gets a plain OutlookAnalysisManager with a null fourth
        /// argument.
        /// </summary>
        private void Start(OutlookWindowManager.AnalysisManagerFactory create = null) =>
            OutlookWindowManager.Current.Initialize(_outlook, create ?? ((doc, window, owner) => new OutlookAnalysisManager(doc, window, owner, null)));

        [Fact]
        public void WordRibbonHoldsTheReportGroupsOfTheMenu()
        {
            var xml = XDocument.Parse(new WordRibbon().GetCustomUI("Microsoft.Word.Document"));
            // Elements without an id add null here, which no menu item matches.
            var ids = xml.Descendants().Select(x => (string)x.Attribute("id")).ToList();
            // Every dynamic report item must appear three times in the Word ribbon: as its group,
            // as its id and as its RunReportMenu_ button.
            foreach (var item in MainRibbonMenuUtil.GetDynMenuItems(false, false, true, false))
            {
                Assert.Contains(item.group, ids);
                Assert.Contains(item.id, ids);
                Assert.Contains("RunReportMenu_" + item.id, ids);
            }

        }

        [Fact]
        public void OutlookRibbonHasADocumentOnlyWhereAMailBodyIsEdited()
        {
            Start();
            var inspector = _outlook.OpenMail("Hello", "A body to check.");
            var ribbon = new OutlookRibbon();

            Assert.True(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButton", Context = inspector }));
            // The explorer's variant has no document until an inline response is being written.
            Assert.False(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButtonL", Context = _outlook.Explorer }));
            _outlook.Explorer.StartInlineResponse("Re: Hello", "An answer.");
            Assert.True(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButtonL", Context = _outlook.Explorer }));
        }

        [Fact]
        public void OutlookRunReportReachesTheAnalysisManagerOfTheMail()
        {
            Start();
            var inspector = _outlook.OpenMail("Hello", "A body to check.");

            // Under Mono the real DoAction stops as it is entered: its body names the WPF progress window.
            var stop = Assert.ThrowsAny<TypeLoadException>(() =>
                new OutlookRibbon().RunReport(new Control { Id = "grammar", Context = inspector, Tag = "grammar;Grammar" }));
            // The type load failure that names SpinnerProgress and is thrown from DoAction shows
            // the call got as far as the mail's manager.
            Assert.Contains("SpinnerProgress", stop.Message);
            Assert.Contains("OutlookAnalysisManager.DoAction", stop.StackTrace);
        }

        [Fact]
        public void OutlookWordCloudIsMadeFromTheMailBodyAsItIsWhenDrawn()
        {
            Start();
            var inspector = _outlook.OpenMail("Hello", "A body to check.");

            // The model is taken before the body changes; the assertion below shows it reads the
            // text when asked, not when it is made.
            var model = OutlookWindowManager.Current.GetWindow(inspector).AnalysisManager.CreateWordCloudModel(out _);
            inspector.Mail.Body = "Words for the cloud.";

            Assert.Equal("Words for the cloud.", model.GetDocText().TrimEnd());
        }

        [Fact]
        public void ASelectionChangeInAMailBodyReachesThatMailsAnalysisManager()
        {
            Start((doc, window, owner) => new CountingManager(doc, window, owner));
            var first = _outlook.OpenMail("First", "The first body.");
            var second = _outlook.OpenMail("Second", "The second body.");
            // The casts hold because Start was given the CountingManager factory.
            var managers = new[] { first, second }.Select(x => (CountingManager)OutlookWindowManager.Current.GetWindow(x).AnalysisManager).ToList();

            ((WordWindow)second.Mail.Editor.ActiveWindow).WordSelection.SetRange(4, 4);

            Assert.Equal(0, managers[0].Looked);
            // Moving the caret in the second mail's editor reads only that mail's view model, and
            // reads it once.
            Assert.Equal(1, managers[1].Looked);
        }
    }
}
