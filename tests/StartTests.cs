using System.Linq;
using System.Xml.Linq;
using HostStandIns.Outlook;
using ManagedOffice;
using Microsoft.Office.Core;
using MiviDor.MainRibbons;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;
using SyneDex.Project;
using SyneDex.Ribbons;
using Xunit;

namespace BrideDor.Tests
{
    public class StartTests
    {
        private class Control : IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
            public string Tag { get; set; }
        }

        private class RecordingManager : OutlookAnalysisManager
        {
            public RecordingManager(ManagedDocument doc, ManagedWindow window, object owner) : base(doc, window, owner, null)
            {
            }

            public string Ran { get; private set; }

            public override bool DoAction(EnumMainRibbonActions action, string tag, ProductMetricsLocation location)
            {
                Ran = tag;
                return true;
            }
        }

        [Fact]
        public void Word_ribbon_holds_the_report_groups_of_the_menu()
        {
            var xml = XDocument.Parse(new WordRibbon().GetCustomUI("Microsoft.Word.Document"));
            var ids = xml.Descendants().Select(x => (string)x.Attribute("id")).ToList();
            foreach (var item in MainRibbonMenuUtil.GetDynMenuItems(false, false, true, false))
            {
                Assert.Contains(item.group, ids);
                Assert.Contains(item.id, ids);
                Assert.Contains("RunReportMenu_" + item.id, ids);
            }

        }

        [Fact]
        public void Outlook_ribbon_has_a_document_only_where_a_mail_body_is_edited()
        {
            var outlook = new OutlookApplication();
            OutlookWindowManager.Current = new OutlookWindowManager(outlook, (doc, window, owner) => new RecordingManager(doc, window, owner));
            var inspector = outlook.OpenMail("Hello", "A body to check.");
            var ribbon = new OutlookRibbon();

            Assert.True(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButton", Context = inspector }));
            Assert.False(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButtonL", Context = outlook.Explorer }));
            outlook.Explorer.StartInlineResponse("Re: Hello", "An answer.");
            Assert.True(ribbon.HasDocument(new Control { Id = "ToggleRealTimeButtonL", Context = outlook.Explorer }));
        }

        [Fact]
        public void Outlook_run_report_reaches_the_window_manager_with_the_report_name()
        {
            var outlook = new OutlookApplication();
            OutlookWindowManager.Current = new OutlookWindowManager(outlook, (doc, window, owner) => new RecordingManager(doc, window, owner));
            var inspector = outlook.OpenMail("Hello", "A body to check.");

            new OutlookRibbon().RunReport(new Control { Id = "grammar", Context = inspector, Tag = "grammar;Grammar" });

            var manager = (RecordingManager)OutlookWindowManager.Current.GetWindow(inspector).AnalysisManager;
            Assert.Equal("grammar", manager.Ran);
        }
    }
}
