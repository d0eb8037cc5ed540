using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using BrideDor.PritenoService;
using BrideDor.PwaService;
using BrideDor.Rephrase;
using BrideDor.Resources;
using BrideDor.SmartTemplate;
using BrideDor.Spark;
using BrideDor.ViewModels;
using HostStandIns.Word;
using ManagedOffice;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Rephrase;
using MelmeFen.SmartTemplate;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.Utils.Extensions;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.Office;
using PRITENOOfficeMonitor;
using PRITENOTextObjectModel;
using SdkServer;
using TelroRia.SDK.Model;
using Xunit;
using WordRange = MelmeFen.WordHighlights.WordRange;

namespace BrideDor.Tests
{
    /// <summary>Writing jobs below their WPF popups: snippets, term base, rephrase, sparks and the ignores kept on the server.</summary>
    [Collection("Settings")]
    public class WritingJobsTests : IDisposable
    {
        // Mono fails on part 001's ThemeInfo (a WPF attribute) when it looks for the neutral language; the strings come from the embedded resource.
        private sealed class EmbeddedStrings : ResourceManager
        {
            /// <summary>
            /// Reads the compiled resources straight from the assembly's manifest stream.
            /// </summary>
            private readonly ResourceSet _set = new ResourceSet(typeof(AppStrings).Assembly.GetManifestResourceStream("BrideDor.Resources.AppStrings.resources"));
            /// <summary>
            /// Culture is ignored, so every lookup returns the neutral string.
            /// </summary>
            public override string GetString(string name, CultureInfo culture) => _set.GetString(name);
        }

        /// <summary>
        /// Stores the replacement in the private static resourceMan field through reflection. A
        /// static constructor runs before the first test of the class creates an instance, so every
        /// string lookup here goes through EmbeddedStrings.
        /// </summary>
        static WritingJobsTests() =>
            typeof(AppStrings).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new EmbeddedStrings());

        // The document's analysis as a popup sees it: the add-in's (internal) realtime API, no document type.
        private sealed class Analysis : IAnalysisContext, IDocumentSettings, IDisposable
        {
            /// <summary>
            /// Each Analysis creates its own internal RealtimeApi by reflection, with constructor
            /// arguments null and false, and disposes it in Dispose.
            /// </summary>
            public IRealtimeApi RealtimeApi { get; } = (IRealtimeApi)Activator.CreateInstance(
                typeof(PritenoSettings).Assembly.GetType("BrideDor.Realtime.RealtimeApi"), new object[] { null, false });
            /// <summary>
            /// The class serves as its own document settings, with no document type, a default
            /// style, and rephrase and Sparks allowed.
            /// </summary>
            public IDocumentSettings DocumentSettings => this;
            public long? DocumentType => null;
            public ApiStyleEnum WritingStyle => default;
            public bool AllowRephraseAndSparks => true;
            public IOverlaidWindow Window => null;
            public IUserInteractions Interactions => null;
            public ITaskRunner TextTaskRunner => null;
            public IUser User => null;
            /// <summary>
            /// The accessors are empty, so handlers are dropped and Changed never fires.
            /// </summary>
            public event EventHandler Changed { add { } remove { } }
            public void Dispose() => RealtimeApi.Dispose();
        }

        private static void PointAt(string baseUrl, ServerSession session)
        {
            BrideDorTests.EnsureMainThread();
            // A null session passes a null id and name, which together with a null URL unpoints
            // the settings.
            BrideDorTests.PointSettingsAt(baseUrl, session?.Id, session?.Name);
        }

        public void Dispose() => PointAt(null, null);

        /// <summary>
        /// The server keeps each list under the full type name of List&lt;T&gt;; the term base test
        /// adds to the returned list to seed the server.
        /// </summary>
        private static List<T> Stored<T>(ServerSession session) => session.Get<List<T>>(typeof(List<T>).FullName);

        private static WordRange RangeOf(string text) =>
            new WordRange(new ManagedDocument(WordApplication.WithDocument(text).ActiveDocument, false, "").Range(0, text.Length));

        // The popups run on Office's main thread, where the view models' awaits come back.
        private static Task<RephraseViewModel> Rephrase(Analysis analysis) => TaskRunner.Instance.RunInWordMainThreadAsync(async () =>
        {
            // Built and loaded on the main thread; Unwrap turns the returned
            // Task<Task<RephraseViewModel>> into the view model's own task.
            var vm = new RephraseViewModel(RangeOf("It is very nice and we are not late."), new RephraseOptions { AnalysisContext = analysis }, new WordTextUtils());
            await vm.LoadRephrasingsAsync();
            return vm;
        }).Unwrap();

        /// <summary>
        /// Builds a SUMMARY Sparks popup over a three-sentence text and generates once; a test may
        /// pass its own API, otherwise PwaApiFactory supplies one.
        /// </summary>
        private static Task<SmartTemplatePopupViewModel> Sparks(Analysis analysis, TelroRia.SDK.Api.ISmartTemplateApi api = null) => TaskRunner.Instance.RunInWordMainThreadAsync(async () =>
        {
            var options = new SmartTemplateOptions("SUMMARY", null, "Edit: Summary", FeatureName.SparksEditor);
            var vm = new SmartTemplatePopupViewModel(analysis, options, RangeOf("The storm came in fast. The boats were pulled ashore. Everyone waited for the storm to pass."), api ?? PwaApiFactory.SmartTemplateApi());
            await vm.GenerateTextAsync();
            return vm;
        }).Unwrap();

        [Fact]
        public async Task SnippetCreatedFromTheWordSelectionIsListedInTheWordSnippetsFolder()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var app = WordApplication.WithDocument("Kind regards,\rThe team.");
            // Selects the first 13 characters, "Kind regards,", which is the text handed to
            // CreateNewSnippet.
            app.Selection.SetRange(0, 13);
            string selected;
            using (var selection = new ManagedApplication(app, false).Selection)
                selected = selection.Text;

            Assert.True(await new SnippetService().CreateNewSnippet(selected));

            var snippet = (await new SnippetService().GetSnippets()).Snippets.Single();
            // A snippet made from plain text gets the default label, the shortcut "newsnippet" and
            // the Word snippets folder.
            Assert.Equal(("New Snippet", "newsnippet", "MS Word Snippets", "Kind regards,"), (snippet.Label, snippet.Shortcut, snippet.Folder, snippet.ContentHtml));
        }

        [Fact]
        public async Task SnippetLookupAnswersNullWhileTheListIsUnchangedSoThePopupKeepsItsList()
        {
            using var server = new ApiServer().Start();
            PointAt(server.BaseUrl, server.AddSession("writer"));
            var service = new SnippetService();
            var first = await service.GetSnippets();
            Assert.Empty(first.Snippets);
            Assert.NotNull(first.ETag);

            // Asking again with the ETag of an unchanged list gives null, which tells the popup to
            // keep what it already shows.
            Assert.Null(await service.GetSnippets(first.ETag));
        }

        [Fact]
        public async Task TermBaseLookupGivesTheApprovedTermsWithTheirETag()
        {
            using var server = new ApiServer().Start();
            var session = server.AddSession("writer");
            PointAt(server.BaseUrl, session);
            // Seeds the session's term base directly on the server.
            Stored<TermBaseItemModel>(session).Add(new TermBaseItemModel { Text = "customer success", Description = "Not: client happiness" });
            var service = new TermBaseService();

            var result = await service.GetTermBaseItems();

            var term = result.TermBaseItems.Single();
            Assert.Equal(("customer success", "Not: client happiness"), (term.Text, term.Description));
            Assert.Null(await service.GetTermBaseItems(result.ETag));
        }

        [Fact]
        public async Task RephraseOffersRewritesOfTheTextAndTheNoCreditsStateOnceTheDailyAllowanceIsUsed()
        {
            // One free rephrase a day: the first call uses it, and the second finds none left.
            using var server = new ApiServer { FreeDailyRephrases = 1 }.Start();
            using var analysis = new Analysis();
            PointAt(server.BaseUrl, server.AddSession("writer"));

            var vm = await Rephrase(analysis);
            Assert.Equal(RephraseViewState.Normal, vm.State);
            Assert.Equal(new[] { "It is nice and we are not late.", "It's very nice and we aren't late.", "It's nice and we aren't late." },
                vm.Suggestions.Select(s => s.Text));
            // The message counts what remains after this call.
            Assert.Equal("0 daily rephrases left.", vm.RemainingCreditsMessage);

            Assert.Equal(RephraseViewState.NoCredits, (await Rephrase(analysis)).State);
        }

        [Fact]
        public async Task SparksGenerateTextFromTheSelectionRefuseLongSelectionsAndOfferAnUpgradeWhenUsedUp()
        {
            // One free Spark a day: the first generation shows 0/1 credits left, and the second
            // lands in OutOfCredits.
            using var server = new ApiServer { FreeDailySparks = 1 }.Start();
            using var analysis = new Analysis();
            PointAt(server.BaseUrl, server.AddSession("writer"));

            var vm = await Sparks(analysis);
            Assert.Equal(SmartTemplatePopupViewState.Default, vm.State);
            Assert.Equal("The storm came in fast. Everyone waited for the storm to pass.", vm.GeneratedText);
            Assert.Equal("0/1", vm.RemainingCreditsText);

            var spent = await Sparks(analysis);
            Assert.Equal(SmartTemplatePopupViewState.OutOfCredits, spent.State);
            Assert.Equal("Upgrade to get more Sparks and unlock all other Premium features too.", spent.OutOfCreditsMessage);

            bool TooLong(int length, string template) => SmartTemplateHelper.IsTextTooLong(new string('a', length),
                new SmartTemplateOptions(template, null, "Edit", FeatureName.SparksEditor), out _, out _);
            // The limits are checked on both sides: FLUENCY allows 2500 characters and refuses
            // 2501, and SUMMARY allows 10000 and refuses 10001.
            Assert.Equal(new[] { false, true, false, true }, new[] { TooLong(2500, "FLUENCY"), TooLong(2501, "FLUENCY"), TooLong(10000, "SUMMARY"), TooLong(10001, "SUMMARY") });
        }

        // A Sparks request that is cancelled on its way.
        private sealed class CancelledSparks : TelroRia.SDK.Api.ISmartTemplateApi
        {
            /// <summary>
            /// Returns a task that is already cancelled, since its token is created cancelled.
            /// </summary>
            public Task<SmartTemplateResponse> PostAsync(SmartTemplateRequest request) =>
                Task.FromCanceled<SmartTemplateResponse>(new CancellationToken(true));
        }

        [Fact]
        public async Task ACancelledSparksRequestEndsInTheErrorStateNotStuckLoading()
        {
            using var analysis = new Analysis();
            // No server is started; the injected API is what answers the request.
            PointAt(null, null);

            // A cancelled request must settle the popup in Error rather than leave it loading.
            Assert.Equal(SmartTemplatePopupViewState.Error, (await Sparks(analysis, new CancelledSparks())).State);
        }

        [Fact]
        public async Task IgnoringATagAndARuleIsKeptOnTheServer()
        {
            using var server = new ApiServer().Start();
            using var analysis = new Analysis();
            var session = server.AddSession("writer");
            PointAt(server.BaseUrl, session);
            // The last argument "4242" comes back on the server as the numeric HashId of the
            // stored ignore.
            var tag = new ExtendedDocTag("goes", 11, 14, "grammar", null, "grammargrammar", "", "", new List<string> { "go" },
                "", Guid.NewGuid().ToString(), false, null, null, "Grammar", null, null, null, false, "4242");

            await analysis.RealtimeApi.IgnoreTagAsync(tag);
            // The five pattern fields are stored unchanged, as the assertion below reads them.
            await analysis.RealtimeApi.AddIgnorePatternAsync("grammar", "Grammar", "agreement", "goes", "77");

            Assert.Equal(4242, Stored<ContextIgnore>(session).Single().HashId);
            var pattern = Stored<IgnorePattern>(session).Single();
            Assert.Equal(("grammar", "Grammar", "agreement", "goes", "77"), (pattern.Report, pattern.Category, pattern.Subcategory, pattern.Term, pattern.HelpId));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task WithoutASessionOrWithTheServerDownTheWritingServicesFailQuietly(bool serverDown)
        {
            using var server = new ApiServer().Start();
            using var analysis = new Analysis();
            // Two failures are tested. When serverDown is false, the server is up but no session
            // is set. When it is true, a session exists but the URL points at a closed port.
            PointAt(serverDown ? BrideDorTests.ClosedPort() : server.BaseUrl, serverDown ? server.AddSession("writer") : null);

            // Each service reports failure through its result instead of throwing: false, empty
            // lists and a null ETag.
            Assert.False(await new SnippetService().CreateNewSnippet("text"));
            var snippets = await new SnippetService().GetSnippets("some-etag");
            Assert.Empty(snippets.Snippets);
            Assert.Null(snippets.ETag);
            Assert.Empty((await new TermBaseService().GetTermBaseItems()).TermBaseItems);

            // The popups settle in their Error states, and rephrase also carries its error
            // message.
            var rephrase = await Rephrase(analysis);
            Assert.Equal(RephraseViewState.Error, rephrase.State);
            Assert.Equal("Rephrasing Error Content", rephrase.ErrorMessage);
            Assert.Equal(SmartTemplatePopupViewState.Error, (await Sparks(analysis)).State);
        }

        // The window's popups as a tag reaches them: report incorrect does what its dialog does, help records its page and thread.
        internal sealed class Interactions : IUserInteractions
        {
            /// <summary>
            /// Completed by the first help popup; HelpThread records which thread showed it.
            /// </summary>
            public readonly TaskCompletionSource<HelpPageViewModel> Help = new TaskCompletionSource<HelpPageViewModel>();
            public Thread HelpThread;
            public ReportIncorrectSuggestionViewModel Report;
            public event EventHandler<HidePopupEventArgs> HidingPopup { add { } remove { } }
            public event EventHandler RephraseTargetChanged { add { } remove { } }
            public IOverlaidWindow Window => null;
            public bool ShowPopupWindow => false;
            public bool AllowReportIncorrect => true;
            public bool AllowViewReportForGoal => false;
            public bool IsMouseOverSuggestionsPopup => false;
            public IOfficeRange RephraseTarget => null;
            public void ConfirmWithUser(object message, string caption, Action<bool> onResponse, string primaryButtonText = null, string secondaryButtonText = null) { }
            public void ShowExclamation(string message, string caption) { }
            public void ShowSuggestionsPopup(DocTagViewModel docTagViewModel, System.Drawing.Point point) { }
            public Task ShowRephrasePopupAsync(IRange targetRange, RephraseOptionsBase options, CancellationToken cancellationToken = default) => Task.CompletedTask;
            public bool PopupIsVisible() => false;
            public void HelpPopup(HelpPageViewModel help, System.Windows.Rect helpLocation)
            {
                HelpThread = Thread.CurrentThread;
                Help.TrySetResult(help);
            }
            public void HidePopup(HidePopupReason reason = HidePopupReason.Other) { }
            /// <summary>
            /// Builds the report view model as the dialog would and keeps it in Report for the test
            /// to drive.
            /// </summary>
            public void ReportIncorrectSuggestion(DocTagViewModel tag, bool moveNext) =>
                Report = new ReportIncorrectSuggestionViewModel(tag, moveNext, new CorrectionContextExtractor(new WordTextUtils()));
            public void NotifyEditorLostFocus() { }
        }

        /// <summary>
        /// "goes" spans 15 to 18 inclusive in "Hi. Me and him goes there ok. Bye.", after "Hi. "
        /// and "Me and him ".
        /// </summary>
        private static ExtendedDocTag Goes() => new ExtendedDocTag("goes", 15, 18, "grammar", null, "grammargrammar", "", "",
            new List<string> { "go", "went" }, "AGREEMENT", Guid.NewGuid().ToString(), false, null, null, "Grammar", null, null, null, false, "4242");

        [Fact]
        public void SparksOptionsAndTheContinueButtonGetTheTitlesOfTheirFeature()
        {
            // Continue items take the Continue feature and all others take Spark, so each title
            // gets its feature's prefix.
            var titles = new SparkOptionsListViewModel().ListItems.OfType<ActionListActionItem>().Select(x =>
                SmartTemplateHelper.GetPopupTitle(x.Kind == ActionItemKind.Continue ? FeatureName.Continue : FeatureName.Spark, x.Name)).ToList();

            // There are 23 items; the first is an edit option and the eleventh is the
            // continue-writing one.
            Assert.Equal(23, titles.Count);
            Assert.Equal(("Edit: Readability", "Continue: Continue writing"), (titles[0], titles[10]));
            Assert.Equal("Continue: Quote", SmartTemplateHelper.GetPopupTitle(FeatureName.ContinueRephrase, "Quote"));
        }

        [Fact]
        public async Task ReportingATagIncorrectPostsItsSentenceAndSuggestions()
        {
            using var server = new ApiServer().Start();
            var session = server.AddSession("writer");
            PointAt(server.BaseUrl, session);
            var interactions = new Interactions();

            // The document's ranges belong to Office's main thread, where the tag's card runs the command.
            await TaskRunner.Instance.RunInWordMainThreadAsync(() =>
            {
                // The range 15 to 19 is end-exclusive and covers the four characters of "goes".
                var range = new WordRange(new ManagedDocument(WordApplication.WithDocument("Hi. Me and him goes there ok. Bye.").ActiveDocument, false, "").Range(15, 19));
                new DocTagViewModel(Goes(), range, interactions, false, null, null).ReportIncorrectCommand.Execute(null);
            });
            var report = interactions.Report;
            // Under Mono the command's requery (a WPF call) fails once the sentence is read.
            await Task.WhenAny(report.Initialization);
            var sent = new TaskCompletionSource<SendFeedbackCompletedEventArgs>();
            // Subscribed before the send command runs, so the completion is not missed.
            report.SendFeedbackCompleted += (s, e) => sent.TrySetResult(e);
            await TaskRunner.Instance.RunInWordMainThreadAsync(() => report.SendFeedbackCommand.Execute(null));

            Assert.Null((await sent.Task).Error);
            var feedback = Stored<Newtonsoft.Json.Linq.JObject>(session).Single();
            // Positions are relative to the sentence: 15 - 4 = 11 and 18 - 4 = 14. The sentence
            // keeps its trailing space, and the suggestions are joined with a tilde.
            Assert.Equal(("Me and him goes there ok. ", 11, 14, "go~went", "AGREEMENT", "grammar"),
                ((string)feedback["Sentence"], (int)feedback["Start"], (int)feedback["End"], (string)feedback["Suggestions"], (string)feedback["HelpId"], (string)feedback["Report"]));
        }
    }
}
