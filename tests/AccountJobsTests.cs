/*
 * Runs the add-in's account-side services against a local ApiServer, each test started and
 * disposed within its own using block. Each test points the shared PritenoSettings singleton at
 * the server's base URL, and at a session or none, through BrideDorTests.PointSettingsAt. It then
 * drives a service and asserts both what it returns and what the server recorded, such as viewed
 * or notified flags and sessions. Non-public types are reached by reflection through the assembly
 * that holds PritenoSettings. Work that signs in or loads view models first ensures a live
 * main-thread dispatcher, because the sign-in events and report loading run there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BrideDor.Goals;
using BrideDor.InApp;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.StoryEdit;
using BrideDor.ViewModels.Login;
using BrideDor.ViewModels.Onboarding;
using BrideDor.ViewModels.SummaryReport;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using HostStandIns.Word;
using ManagedOffice;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Utils;
using Newtonsoft.Json.Linq;
using SdkServer;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Xunit;

namespace BrideDor.Tests
{
    /// <summary>Account-side jobs below the views, against the server stand-in.</summary>
    [Collection("Settings")]
    public class AccountJobsTests
    {
        /// <summary>
        /// Report name given to every stored report the server holds here, and expected back as the
        /// ready report's ReportName.
        /// </summary>
        private const string Manuscript = StoryEditReportNames.ManuscriptAnalysis;

        /// <summary>
        /// Resolves a type by its full name in the assembly that holds PritenoSettings, which
        /// reaches types the tests cannot name directly; Assembly.GetType returns null for an
        /// unknown name.
        /// </summary>
        private static Type BrideDorType(string type) => typeof(PritenoSettings).Assembly.GetType(type);

        /// <summary>
        /// Races the task against a five-second delay. If the task wins it is awaited again, so its
        /// result or exception comes through; otherwise a TimeoutException fails the test. The task
        /// itself keeps running after a timeout.
        /// </summary>
        private static async Task<T> Within<T>(Task<T> task) =>
            await Task.WhenAny(task, Task.Delay(5000)) == task ? await task : throw new TimeoutException();

        /// <summary>
        /// Builds a fresh stored-report view model for one blob under the Manuscript report name,
        /// with both flags false.
        /// </summary>
        private static StoredReportViewModel StoredReport(string blob) => new StoredReportViewModel(new ReportHistoryItemInfo(blob, Manuscript, false, false));

        // As in Office, on the main thread: a test thread may hold a dispatcher that never runs.
        private static Task OnMain(Func<Task> work) => TaskRunner.Instance.RunInWordMainThreadAsync(work).Unwrap();

        /// <summary>
        /// A valid session gets tags back. A stale session and then a closed port each make the
        /// check return null, and each raises one connection status in that order.
        /// </summary>
        [Fact]
        public async Task RealtimeCheckGivesTagsAndA401OrAServerDownSetsTheConnectionStatus()
        {
            // Clears SimpleIoc registrations left by earlier tests before Configuration.Configure
            // runs with isOutlook false.
            SimpleIoc.Default.Reset();
            Configuration.Configure(isOutlook: false);
            var statuses = new List<ConnectionStatus>();
            using (var server = new ApiServer().Start())
            using (var api = (IRealtimeApi)Activator.CreateInstance(BrideDorType("BrideDor.Realtime.RealtimeApi"), null, false))
            {
                // Records every status change in order; the final assertion expects exactly two,
                // so the successful first check must raise none.
                api.OnConnectionStatusChanged += (s, status) => statuses.Add(status);
                // Fixes every check to no text formatting, the Academic style and English, so only
                // the text and the settings vary.
                Task<CheckResult> Check(string text) => api.CheckAsync(text, false, new ApiTextFormatting[0], ApiStyleEnum.Academic, null, ApiLanguageEnum.En);
                var session = server.AddSession("writer");
                BrideDorTests.PointSettingsAt(server.BaseUrl, session.Id, session.Name);
                // The doubled word starts at index 12: "The cat sat " is twelve characters, so the
                // tag is ("on on", 12).
                var result = await Check("The cat sat on on the mat.");
                // Session id plus 100 is unknown to the server, so the check is refused with a
                // 401.
                BrideDorTests.PointSettingsAt(server.BaseUrl, session.Id + 100, "stale");
                Assert.Null(await Check("Some text."));
                // Same valid session, but nothing listens at this address, so the request fails to
                // connect.
                BrideDorTests.PointSettingsAt(BrideDorTests.ClosedPort(), session.Id, session.Name);
                Assert.Null(await Check("Some text."));

                Assert.Equal(new[] { ("on on", 12) }, result.Tags.Select(t => (t.Text, t.StartPos)));
                // The banner's template selector knows these statuses as Unauthorized and Error.
                Assert.Equal(new[] { ConnectionStatus.Unauthorized, ConnectionStatus.Error }, statuses.ToArray());
            }
        }

        /// <summary>
        /// Fetching document types stays pending while the session is invalid and completes once a
        /// valid sign-in happens; each document then keeps its own chosen type.
        /// </summary>
        [Fact]
        public async Task DocumentTypesWaitForAValidSessionAndAChoiceIsStoredPerDocument()
        {
            // Sign-in events are delivered on the main thread, which must be running before
            // AuthenticationService is used.
            BrideDorTests.EnsureMainThread();
            // Removes cached type and goal files so the list comes from this server.
            BrideDorTests.DropCachedDocumentTypes();
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                // Settings carry no session; only the sign-in calls below supply one.
                BrideDorTests.PointSettingsAt(server.BaseUrl, null, null);
                AuthenticationService.Current.SignIn(session.Id + 100, "stale", new AppUserDetails());
                var types = new DocumentTypeService().GetDocumentTypesAsync();
                // Gives the pending fetch 1.5 seconds in which it must neither finish nor see a
                // valid session from the stale sign-in.
                await Task.Delay(1500);
                Assert.False(types.IsCompleted || AuthenticationService.Current.HasValidSession);

                AuthenticationService.Current.SignIn(session.Id, session.Name, new AppUserDetails());
                // A valid sign-in must release the waiting fetch within five seconds; chosen[0] is
                // General and chosen[1] is Short story, as the final assertion shows.
                var chosen = (await Within(types)).Select(t => new DocumentTypeData { DocumentType = t }).ToList();

                var app = new WordApplication();
                // Calls a static DocumentTypeStore method by reflection, passing the FullName of a
                // document opened at the given path as its first argument, so each choice is keyed
                // by document.
                object Store(string method, string path, params object[] args) => BrideDorType("BrideDor.Goals.DocumentTypeStore").GetMethod(method)
                    .Invoke(null, args.Prepend(new ManagedDocument(app.OpenDocument("Text.", path), false, "").FullName).ToArray());
                Store("SaveDocumentTypeData", "/d/post.docx", chosen[0]);
                Store("SaveDocumentTypeData", "/d/story.docx", chosen[1]);

                // new.docx never had a type saved, so its load yields null, which the
                // null-conditional in the assertion turns into a null display name.
                var loaded = new[] { "/d/post.docx", "/d/story.docx", "/d/new.docx" }.Select(d => (DocumentTypeData)Store("LoadDocumentTypeData", d));
                Assert.Equal(new[] { "General", "Short story", null }, loaded.Select(d => d?.DocumentType.DisplayName));
            }
        }

        /// <summary>
        /// Stored reports are listed, marked viewed and loaded. The loaded page's button docks the
        /// report, and a stale session makes loading fail and raise one login request.
        /// </summary>
        [Fact]
        public async Task StoredReportsAreListedDiscardedOpenedAndDockedAndA401AsksForLogin()
        {
            BrideDorTests.EnsureMainThread();
            // Keeps only the first MarkedAsViewedMessage, since TrySetResult ignores any later
            // ones.
            var viewed = new TaskCompletionSource<MarkedAsViewedMessage>();
            var loginRequests = 0;
            // Both registrations use this test object as recipient, so one Unregister call removes
            // them together.
            Messenger.Default.Register<MarkedAsViewedMessage>(this, m => viewed.TrySetResult(m));
            Messenger.Default.Register<LoginRequestedMessage>(this, _ => loginRequests++);
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                var draft = server.AddStoredReport(session, Manuscript, null, "Draft", "<p>Draft</p>");
                var novel = server.AddStoredReport(session, Manuscript, null, "Novel", "<p>Your novel</p>");
                BrideDorTests.PointSettingsAt(server.BaseUrl, session.Id, session.Name);
                // The factory client uses the base URL and session just written to the settings;
                // the list comes back in server order, with Draft first.
                var items = (await PwaApiFactory.ReportHistoryApi().GetReportHistoryItemsAsync()).Select(x => new ReportHistoryItemViewModel(x)).ToList();
                // Marks the Draft item. The first viewed message must still name the novel loaded
                // next, so this mark through the list raises no message.
                await items[0].MarkAsViewedAsync();
                var report = StoredReport(novel.BlobName);
                await OnMain(report.LoadReportAsync);

                Assert.Equal(novel.BlobName, (await Within(viewed.Task)).Item.BlobName);
                Assert.Equal(new[] { "Draft", "Novel" }, items.Select(x => x.Name));
                // StartsWith because the loaded content adds markup after the stored HTML,
                // including the dock button read below.
                Assert.StartsWith("<p>Your novel</p>", report.Content);
                Assert.True(items[0].IsViewed && draft.IsViewed && novel.IsViewed);
                // The page's button posts, through the web view, the message that docks the report.
                var posted = Regex.Match(report.Content, @"<button onclick='window\.chrome\.webview\.postMessage\((.+?)\)'>").Groups[1].Value;
                // Counts Docked events to prove the event fires exactly once.
                var docked = 0;
                report.Docked += (s, e) => docked++;
                // Passes the button's postMessage argument text as the web view would deliver it.
                report.ProcessMessage(posted);
                Assert.True(report.IsDocked && docked == 1);

                // A new view model, so the first report's loaded content and state cannot satisfy
                // these checks.
                var refused = StoredReport(novel.BlobName);
                BrideDorTests.PointSettingsAt(server.BaseUrl, session.Id + 100, "stale");
                await OnMain(refused.LoadReportAsync);
                // Unregisters before asserting, so a failing assertion does not leave these
                // handlers on the shared messenger.
                Messenger.Default.Unregister(this);
                Assert.True(refused.HasError && !refused.HasContent);
                // Exactly one: the earlier load with a valid session requested no login.
                Assert.Equal(1, loginRequests);
            }
        }

        /// <summary>
        /// A stored report is announced through ReportReady and handed out once; marking all
        /// reports notified clears the notice on a later check.
        /// </summary>
        [Fact]
        public async Task AReadyReportIsAnnouncedOnceAndMarkingAllNotifiedClearsTheNotice()
        {
            BrideDorTests.EnsureMainThread();
            // A singleton shared across tests; the handler added here is removed again before the
            // assertions.
            var service = ReportNotificationService.Instance;
            var ready = new TaskCompletionSource<bool>();
            void OnReady(object s, System.ComponentModel.HandledEventArgs e) => ready.TrySetResult(true);
            service.ReportReady += OnReady;
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                var item = server.AddStoredReport(session, Manuscript, null, "Draft", "");
                // No session in the settings, so the sign-in below provides it.
                BrideDorTests.PointSettingsAt(server.BaseUrl, null, null);
                AuthenticationService.Current.SignIn(session.Id, session.Name, new AppUserDetails());
                // Turns DevFeaturesWip on for the checks; it is reset to null before the
                // assertions.
                PritenoSettings.Instance.FeatureOverrides = new Dictionary<string, bool?> { ["DevFeaturesWip"] = true };
                await service.CheckForNotificationAsync();
                // The ready report is read only after the event fires; a timeout throws here
                // instead.
                var first = await Within(ready.Task) ? service.GetReadyReport() : null;
                // The notice stays up while a second GetReadyReport returns null, so the report is
                // handed out only once.
                var notified = service.HasNotification && service.GetReadyReport() == null;
                await service.MarkAllAsNotifiedAsync();
                await service.CheckForNotificationAsync();
                var cleared = !service.HasNotification;
                PritenoSettings.Instance.FeatureOverrides = null;
                service.ReportReady -= OnReady;

                Assert.Equal((item.BlobName, Manuscript), (first.BlobName, first.ReportName));
                // IsUserNotified on the server item shows that MarkAllAsNotifiedAsync reached the
                // server.
                Assert.True(notified && cleared && item.IsUserNotified);
            }
        }

        /// <summary>
        /// Enterprise sign-in succeeds only while the server's HMAC key matches, and API clients
        /// built by the factory use the manual proxy from the settings.
        /// </summary>
        [Fact]
        public void SignInIsSignedWithTheServersKeyAndFactoryClientsTakeTheManualProxy()
        {
            BrideDorTests.EnsureMainThread();
            using (var server = new ApiServer().Start())
            {
                var service = new PritenoService.PritenoService();
                // Registers the current user's name, with no password, so enterprise sign-in can
                // find it.
                server.Users[service.GetUserName()] = null;
                BrideDorTests.PointSettingsAt(server.BaseUrl, null, null);
                // The returned session id must be one the server created.
                Assert.True(server.Sessions.ContainsKey(service.AuthenticateEnterprise().SessionId.Value));
                // With a different server key the same request is refused with a 401.
                server.HmacKey = "another key";
                Assert.Equal(401, Assert.Throws<ApiException>(() => service.AuthenticateEnterprise()).ErrorCode);
            }

            var settings = PritenoSettings.Instance;
            var proxy = BrideDorType("BrideDor.PwaService.PwaProxy");
            // Invokes the non-public SetupProxy on the non-public static PwaProxy.Instance with
            // the settings, applying the current proxy fields.
            void Setup() => proxy.GetMethod("SetupProxy", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(proxy.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), new object[] { settings });
            // The finally block restores AutoDetect and runs Setup again, so later tests do not
            // inherit the manual proxy.
            try
            {
                (settings.ProxyType, settings.ProxyServer, settings.Port) = (ProxyType.Manual, "proxy.example", "8080");
                Setup();
                // The client is built after Setup, so it must carry the manual proxy.
                var client = PwaApiFactory.ReportHistoryApi().Configuration.ApiClient.RestClient;
                Assert.Equal(new Uri("http://proxy.example:8080/"), client.Proxy.GetProxy(new Uri("https://api.telroria.example/")));
            }
            finally
            {
                (settings.ProxyType, settings.ProxyServer, settings.Port) = (ProxyType.AutoDetect, null, null);
                Setup();
            }
        }

        /// <summary>
        /// An API override is written to and read back from the settings file, but one equal to the
        /// default address is dropped.
        /// </summary>
        [Fact]
        public void SavedSettingsKeepAnApiOverrideButDropOneThatIsTheDefaultAddress()
        {
            // Save writes the settings file, and a new PritenoSettings reads it back.
            new PritenoSettings { ApiBasePathOverride = "https://api.staging.example/" }.Save();
            Assert.Equal("https://api.staging.example/", new PritenoSettings().ApiBasePath);
            // The default address without its trailing slash still counts as the default.
            new PritenoSettings { ApiBasePathOverride = "https://api.telroria.example" }.Save();
            var loaded = new PritenoSettings();

            // The override reads back as null, and ApiBasePath falls back to the default address
            // with a trailing slash.
            Assert.Equal((null, "https://api.telroria.example/"), (loaded.ApiBasePathOverride, loaded.ApiBasePath));
            // The file under the test run's app-data folder has no ApiBasePath key.
            Assert.Null(JObject.Parse(File.ReadAllText(Path.Combine(TestAppData.Folder, "local", "PRITENO", "wordaddin.settings")))["ApiBasePath"]);
        }

        /// <summary>
        /// Goal evaluation per document type, and the main tones, are driven by text stats from a
        /// real realtime check.
        /// </summary>
        [Fact]
        public async Task EachDocumentTypesGoalAndTheTonesAreEvaluatedFromTheStatsOfTheRealtimeCheck()
        {
            BrideDorTests.DropCachedDocumentTypes();
            using (var server = new ApiServer().Start())
            {
                // The checked text is an invitation reply; its cache yields the stats used below.
                var cache = await TagsAndHighlightsTests.CheckedInRealtime(server, "Thank you for your kind invitation to the conference next month. " +
                    "We are delighted to attend and would gladly present our recent findings on regional transport planning.");
                var stats = cache.GetTextStats();
                // Signs in with the session id and name the realtime check left in the settings.
                AuthenticationService.Current.SignIn(PritenoSettings.Instance.SessionId.Value, PritenoSettings.Instance.SessionName, new AppUserDetails());
                var service = new DocumentTypeService();
                var evaluator = BrideDorType("BrideDor.Goals.GoalsEvaluator");
                // Looks up a type by display name, fetches its goals and evaluates them by
                // reflection; Single requires exactly one goal per type.
                async Task<GoalEvaluation> Goal(string type) => ((List<GoalEvaluation>)evaluator.GetMethod("UpdateFromStats").Invoke(null, new object[]
                    { await service.GetGoalsAsync((await Within(service.GetDocumentTypesAsync())).Single(t => t.DisplayName == type).Id.Value), stats })).Single();
                var general = await Goal("General");
                var story = await Goal("Short story");
                var tones = BrideDorType("BrideDor.Goals.ToneGoalEvaluator");
                // ToneGoalEvaluator is built through its non-public constructor, and EvaluateAsync
                // takes the stats and a token.
                var mainTones = await (Task<IReadOnlyList<string>>)tones.GetMethod("EvaluateAsync")
                    .Invoke(Activator.CreateInstance(tones, true), new object[] { stats, CancellationToken.None });

                // Grade 8 meets General's limit of grade 9. The same text misses Short story's
                // limit of grade 7 by one grade, which counts as close, so the action to resolve
                // is Decrease.
                Assert.Equal((true, "8", "Easy to read for General: grade 9 or below."), (general.IsAchieved, general.DisplayValue, general.Description));
                Assert.True(!story.IsAchieved && story.IsClose);
                Assert.Equal("Decrease", evaluator.GetMethod("GetActionToResolve").Invoke(null, new object[] { story }));
                // Sorted, since only the set of tones is asserted, not their order.
                Assert.Equal(new[] { "ToneJoy", "TonePoliteness" }, mainTones.OrderBy(x => x));
            }
        }

        // The browser's side of a posted form: the cookies the answer sets, as the page's document.cookie lists them.
        private static string PostForm(string url, string form)
        {
            // Raw HTTP/1.0 over TCP, so the answer is read exactly as sent, redirects are not
            // followed, and its Set-Cookie headers stay visible.
            var uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                var stream = tcp.GetStream();
                // Content-Length uses the character count, which matches the ASCII byte count
                // because the forms are URL-encoded ASCII.
                var request = Encoding.ASCII.GetBytes($"POST {uri.PathAndQuery} HTTP/1.0\r\nHost: {uri.Authority}\r\n" +
                    $"Content-Type: application/x-www-form-urlencoded\r\nContent-Length: {form.Length}\r\n\r\n{form}");
                // With HTTP/1.0 and no keep-alive the server closes the connection after
                // answering, which lets ReadToEnd return.
                stream.Write(request, 0, request.Length);
                // Takes each Set-Cookie header, drops its 12-character prefix and keeps only
                // name=value before the first semicolon. For example, "Set-Cookie: sessionId=42;
                // Path=/" becomes "sessionId=42", and the pairs are joined with "; ".
                return string.Join("; ", new StreamReader(stream).ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.None)
                    .Where(l => l.StartsWith("Set-Cookie: ")).Select(l => l.Substring(12).Split(';')[0]));
            }
        }

        /// <summary>
        /// The login page pre-fills the email and refuses a wrong password. The sign-up page sets
        /// cookies from which CheckLogin returns the user and stores the session.
        /// </summary>
        [Fact]
        public void TheSignInPagesRefuseAWrongPasswordAndSetTheCookiesTheLoginDialogReads()
        {
            using (var server = new ApiServer().Start())
            {
                // The server knows one user and one password.
                server.Users["reader@example.com"] = "secret";
                // Both LoginUrl and RegisterUrl are built from this override; it is cleared again
                // before the assertions.
                PritenoSettings.Instance.PritenoWebsitePathOverride = server.BaseUrl;
                var login = new LoginViewModel(null);
                // The email passed in the query string is expected back in the page's input value.
                var page = new WebClient().DownloadString(login.LoginUrl + "?email=reader%40example.com");
                var refused = PostForm(login.LoginUrl, "email=reader%40example.com&password=wrong");
                // The correct password posted to the sign-up URL yields cookies that CheckLogin
                // accepts.
                var signedUp = PostForm(new SignupViewModel().RegisterUrl, "email=reader%40example.com&password=secret");
                PritenoSettings.Instance.PritenoWebsitePathOverride = null;

                Assert.Contains("value=\"reader@example.com\"", page);
                Assert.Null(login.CheckLogin(refused));
                Assert.Equal("reader@example.com", login.CheckLogin(signedUp)?.Email);
                // CheckLogin also writes the session into the settings, whose name must match the
                // server's session with that id.
                Assert.Equal(server.Sessions[PritenoSettings.Instance.SessionId.Value].Name, PritenoSettings.Instance.SessionName);
            }
        }

        /// <summary>
        /// Cookie parsing copes with a cookie that has no '=', a repeated name and a JSON value,
        /// and still finds the user details.
        /// </summary>
        [Fact]
        public void TheLoginDialogReadsTheSignInCookiesBesideACookieWithoutValueAndARepeatedName()
        {
            // "consent" has no value and "theme" appears twice; neither may stop sessionId,
            // sessionName and userdetails from being read.
            var cookies = "consent; theme=dark; sessionId=42; sessionName=abc; theme=light; userdetails={\"Email\":\"reader@example.com\"}";

            Assert.Equal("reader@example.com", new LoginViewModel(null).CheckLogin(cookies)?.Email);
        }

        /// <summary>
        /// A server in-app message is raised once through RequestShowMessage, and after it is
        /// consumed the server has none left for "word".
        /// </summary>
        [Fact]
        public async Task AnInAppMessageOfTheServersSettingIsRaisedOnceAndGoneWhenConsumed()
        {
            BrideDorTests.EnsureMainThread();
            using (var server = new ApiServer().Start())
            {
                // The server offers one message with id "goals".
                server.InAppMessages.Add(JObject.FromObject(new { MessageId = "goals", Html = "<p>Set goals per document</p>", Payload = "{}" }));
                var session = server.AddSession("writer");
                BrideDorTests.PointSettingsAt(server.BaseUrl, null, null);
                AuthenticationService.Current.SignIn(session.Id, session.Name, new AppUserDetails());
                var raised = new TaskCompletionSource<InAppMessageInfo>();
                void OnShow(object s, RequestShowMessageEventArgs e) => raised.TrySetResult(e.Message);
                InAppManager.Current.RequestShowMessage += OnShow;
                // Initialized for "word" before checking; the same name is used for the server
                // query below.
                InAppManager.Current.Initialize("word");
                await InAppManager.Current.CheckForMessageAsync();
                var message = await Within(raised.Task);
                // Unsubscribes before consuming, so consuming does not go through this handler.
                InAppManager.Current.RequestShowMessage -= OnShow;
                await InAppManager.Current.ConsumeAsync(message.MessageId);

                Assert.Equal("<p>Set goals per document</p>", message.Html);
                // Consuming by id removed the message on the server, so the next query for "word"
                // returns null.
                Assert.Null(await PwaApiFactory.InAppApi().GetNextMessageForAUserAsync("word"));
            }
        }
    }
}
