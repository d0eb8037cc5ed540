using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrideDor.PwaService;
using BrideDor.Utils;
using BrideDor.ViewModels.Sidebar;
using BrideDor.ViewModels.SummaryReport;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using GalaSoft.MvvmLight.Ioc;
using HostStandIns.Word;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.TextPositionMaps;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.ViewModels.Tags;
using MelmeFen.WordHighlights;
using SdkServer;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Xunit;
using LanguageFilter = MelmeFen.WordHighlights.LanguageFilter;
using WordRange = MelmeFen.WordHighlights.WordRange;

namespace BrideDor.Tests
{
    /// <summary>Reports, summary/critique/inspiration, word cloud and clearing, below the WPF views (AnalysisViewModelBase's constructor needs WPF's ListCollectionView).</summary>
    [Collection("Settings")]
    public class ReportJobsTests : IDisposable
    {
        private const string Text = "A garden path.\rThe garden was green on on the path.";

        private static void PointAt(string basePath, ServerSession session)
        {
            BrideDorTests.PointSettingsAt(basePath, session?.Id, session?.Name);
            PritenoSettings.Instance.PritenoWebsitePathOverride = basePath;
        }

        public void Dispose() => PointAt(null, null);

        private static MethodInfo Internal(string type, string method) =>
            typeof(ITextService).Assembly.GetType(type).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        private static (ManagedDocument doc, WordSelectionWrapper selection) Word(string text)
        {
            var doc = new ManagedDocument(WordApplication.WithDocument(text).ActiveDocument, false);
            return (doc, new WordSelectionWrapper(doc.ActiveWindow, LanguageFilter.CheckOnlyEnglish, default, null, doc.GetSelectionMode()));
        }

        // The steps of AnalysisViewModelBase.GetEditsAsync, each through the add-in's own class.
        private static async Task<(List<DocTagViewModel> tags, SidebarViewModel sidebar, HighlightTagCache cache)> RunReport(string text, params string[] reports)
        {
            BrideDorTests.EnsureMainThread();
            SimpleIoc.Default.Reset();
            Configuration.Configure(isOutlook: false);
            var (doc, selection) = Word(text);
            var map = selection.GetText();
            var toFormatting = Internal("BrideDor.Realtime.RealtimeApi", "ToFormatting");
            var request = new TextAnalysisRequest(map.Text, map.GetFormatting().Select(f => (TextFormatting)toFormatting.Invoke(null, new object[] { f })).ToList(), false, reports.ToList(),
                (TextAnalysisRequest.StyleEnum?)PritenoSettings.Instance.WritingStyle, null, (TextAnalysisRequest.LanguageEnum?)ApiLanguageEnum.En, null);
            var response = await SimpleIoc.Default.GetInstanceWithoutCaching<ITextService>().AnalyzeAsync(request);

            var extTags = await (Task<List<ExtendedDocTag>>)Internal("BrideDor.ViewModels.AnalysisViewModelBase", "TagsToViewModels").Invoke(null, new object[] { response.Tags, map, false });
            var range = (IDocumentRange)Activator.CreateInstance(typeof(ITextService).Assembly.GetType("BrideDor.ViewModels.WholeDocumentRange"), map, selection);
            var cache = new HighlightTagCache(true, true, null);
            var tags = await cache.ApplyHighlightsAsync(range, extTags.ToArray(), map.Text, false, new Dictionary<string, MelmeFen.Realtime.Scores.ApiTextStat>(), null, null);
            var overlaid = new WordNativeWindow(doc.ActiveWindow);
            return (tags, SidebarViewModelBuilder.SidebarRebuildViewModel(null, response, null, true, tags, overlaid, false), cache);
        }

        [Fact]
        public async Task AReportMarksTheTagsOfTheChosenReportOnTheFlaggedWordsAndListsThemInTheSidebar()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));

            var (tags, sidebar, _) = await RunReport(Text, "grammar");

            var tag = Assert.Single(tags);
            Assert.Equal("on on", tag.Range.GetText(false));
            Assert.Equal(Text.IndexOf("on on", StringComparison.Ordinal), tag.Range.GetStart());
            Assert.True(((WordRange)tag.Range).IsMarked);
            var item = sidebar.Items.Single(i => i.Category == "Doubled word");
            Assert.Same(tag, item.SubItems.Single().Tags.Single());
        }

        [Fact]
        public async Task ClearingTheReportUnmarksItsRangesAndDropsItsTags()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var (tags, sidebar, cache) = await RunReport(Text, "grammar", "repeats");
            var ranges = tags.Select(t => (WordRange)t.Range).ToList();
            Assert.Equal(2, ranges.Count(r => r.IsMarked));

            sidebar.RemoveHighlights();
            Assert.DoesNotContain(ranges, r => r.IsMarked);
            Assert.DoesNotContain(tags, t => t.IsDisposed);

            cache.Clear();
            Assert.All(tags, t => Assert.True(t.IsDisposed));
            Assert.Empty(cache.GetCurrentTagsUnordered());
        }

        [Fact]
        public async Task SummaryCritiqueAndInspirationAnswerWithTheHtmlAndContentsOfTheDocument()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var (_, selection) = Word(Text);
            var text = selection.GetText().Text;
            var style = PritenoSettings.Instance.WritingStyle;

            var summary = await PwaApiFactory.SummaryApi().PostAsync(new SummaryAnalysisRequest(text, new List<TextFormatting>(),
                new AnalysisSettings(11, 18, 30, 25, 40, 3, 15.0, 4.0, 2.0, 30.0, 0.0, 0.6, 6.0), null, null, true, null, null, style, null, ApiLanguageEnum.eLangUndefined));
            var critique = await PwaApiFactory.CritiqueApi().PostAsync(new CritiqueAnalysisRequest(text, true, style: style, doctype: null, language: ApiLanguageEnum.eLangUndefined));
            var inspiration = await PwaApiFactory.InspirationApi().PostAsync(new InspirationAnalysisRequest(text, "Short story", false, style: style, doctype: null, language: ApiLanguageEnum.eLangUndefined));

            var vm = new SummaryReportViewModel(SummaryReportKind.Summary_2nd_Opinion);
            vm.SetBusy();
            vm.LoadReportData(summary.Text);
            Assert.True(vm.IsReportLoaded);
            Assert.Contains("<td>Doubled words</td><td>1</td>", vm.Content);
            Assert.Contains("<td>garden</td><td>2</td>", vm.Content);
            Assert.Contains("href=\"#repeats\"", summary.TOC);
            Assert.Contains("The garden was green on on the path.", critique.Html);
            Assert.Contains("href=\"#replace\"", critique.TOC);
            Assert.Contains("Themes to develop (Short story)", inspiration.Html);
            Assert.Contains("&quot;garden&quot;", inspiration.Html);
        }

        [Fact]
        public async Task TheWordCloudOfTheDocumentComesBackAsAnImageFileAndAnEmptiedDocumentDropsIt()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var (doc, selection) = Word(Text);
            var vm = new WordCloudSettingsViewModel { GetDocText = () => selection.GetText().Text };

            var bytes = File.ReadAllBytes(await Regenerate(vm));
            Assert.True(bytes.Length > 100);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
            // Save downloads it again, from under the service base path (a 404 throws).
            var saved = Path.GetTempFileName();
            vm.CmdSaveImage.Execute(saved);
            Assert.Equal(bytes, File.ReadAllBytes(saved));
            File.Delete(saved);

            using (var content = doc.Content)
                content.Text = " ";
            Assert.Null(await Regenerate(vm));
        }

        private static async Task<string> Regenerate(WordCloudSettingsViewModel vm)
        {
            vm.CmdRegenerate.Execute(null);
            for (var i = 0; i < 200 && vm.IsBusy; i++)
                await Task.Delay(50);
            Assert.False(vm.IsBusy);
            return vm.ImagePath;
        }

        [Fact]
        public async Task ARefusedSessionAnswers401AndAStoppedServerAnotherCodeAndNeitherGivesAWordCloud()
        {
            SimpleIoc.Default.Reset();
            Configuration.Configure(isOutlook: false);
            async Task<int> Code(Func<Task> call) => (await Assert.ThrowsAsync<ApiException>(call)).ErrorCode;
            var calls = new Func<Task>[]
            {
                () => SimpleIoc.Default.GetInstanceWithoutCaching<ITextService>().AnalyzeAsync(new TextAnalysisRequest(Text)),
                () => PwaApiFactory.SummaryApi().PostAsync(new SummaryAnalysisRequest { Text = Text }),
                () => PwaApiFactory.CritiqueApi().PostAsync(new CritiqueAnalysisRequest(Text)),
                () => PwaApiFactory.InspirationApi().PostAsync(new InspirationAnalysisRequest(Text, "Short story")),
            };
            using (var server = new ApiServer().Start())
            {
                PointAt(server.BaseUrl, new ServerSession(99, "unknown"));
                foreach (var call in calls)
                    Assert.Equal(401, await Code(call));
                Assert.Null(await Regenerate(new WordCloudSettingsViewModel { GetDocText = () => Text }));
            }
            PointAt(BrideDorTests.ClosedPort(), null);
            foreach (var call in calls)
                Assert.NotEqual(401, await Code(call));
            Assert.Null(await Regenerate(new WordCloudSettingsViewModel { GetDocText = () => Text }));
        }

        [Fact]
        public async Task AWordCloudWhoseImageCannotBeDownloadedGivesNoImage()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            PritenoSettings.Instance.PritenoWebsitePathOverride = BrideDorTests.ClosedPort();

            Assert.Null(await Regenerate(new WordCloudSettingsViewModel { GetDocText = () => Text }));
        }

        [Fact]
        public void TheSecondOpinionCritiqueAndInspirationWindowsTrackTheReportTheyStandForWhenClosed()
        {
            Assert.Equal("summary2n", new SummaryReportViewModel(SummaryReportKind.Summary_2nd_Opinion).ReportId);
            Assert.Equal("critique", new SummaryReportViewModel(SummaryReportKind.Sentences_To_Replace).ReportId);
            new SummaryReportViewModel(SummaryReportKind.Inspiration).TrackUIAction("Close Summary");
        }

        [Fact]
        public async Task ACritiqueIsFiledInTheReportHistoryAndOpensFromIt()
        {
            BrideDorTests.EnsureMainThread();
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var critique = await PwaApiFactory.CritiqueApi().PostAsync(new CritiqueAnalysisRequest(Text, true));

            var item = new StoryEdit.ReportHistoryItemViewModel((await PwaApiFactory.ReportHistoryApi().GetReportHistoryItemsAsync()).Single());
            var report = new StoredReportViewModel(new StoryEdit.ReportHistoryItemInfo(item.BlobName, item.ReportName, item.IsViewed, false));
            await MelmeFen.Utils.TaskRunner.Instance.RunInWordMainThreadAsync(report.LoadReportAsync).Unwrap();

            Assert.Equal(("A garden path.", SummaryReportKind.Critique), (item.Name, item.ReportKind));
            Assert.Equal(critique.Html, Regex.Replace(report.Content, "<button.*</button>", ""));
        }
    }
}
