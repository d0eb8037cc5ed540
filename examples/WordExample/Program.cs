// Example host: does Word's part in loading the Word add-in (part 005) against the Word and server stand-ins, or with
// --outlook Outlook's part in loading the Outlook add-in (part 003) against the Outlook stand-in.
// Usage: WordExample [--outlook] [--api <baseUrl>] [--file <path> | text...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BrideDor;
using BrideDor.PwaService;
using GalaSoft.MvvmLight.Ioc;
using HostStandIns.Outlook;
using HostStandIns.Word;
using MelmeFen.Realtime.ApiClasses;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using MiviDor.MainRibbons;
using PRITENOUtils.Common.MainRibbonMnu;
using SyneDex.Ribbons;
using TelroRia.SDK.Model;

namespace WordExample
{
    /// <summary>
    /// Runs the Word add-in, or the Outlook add-in with --outlook, against local host objects,
    /// printing each call the host makes and what comes back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Two paragraphs split by \r, Word's paragraph mark; used when neither a file nor words
        /// are given.
        /// </summary>
        private const string DefaultText = "The the report was finished late.  The report was long, and the editor read the report twice.\r" +
                                           "A second paragraph follows here.";

        /// <summary>
        /// A ribbon control as the host passes it to callbacks: Context carries the window or
        /// inspector, Tag the report's 'id;name'.
        /// </summary>
        private class Control : IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
            public string Tag { get; set; }
        }

        // Word hands the ribbon an IRibbonUI in OnRibbonLoad; this one only shows what the add-in asks of it.
        private class RibbonUI : IRibbonUI
        {
            public void Invalidate() => Console.WriteLine("  (ribbon asked Word to redraw all controls)");
            public void InvalidateControl(string id) => Console.WriteLine("  (ribbon asked Word to redraw " + id + ")");
        }

        /// <summary>
        /// --outlook switches the host; --api and --file take the next argument, but a flag with
        /// nothing after it is kept as text. Everything else is text joined by single spaces, e.g.
        /// arguments 'a --api' give the text 'a --api'.
        /// </summary>
        public static int Main(string[] args)
        {
            string api = null, file = null;
            var outlook = false;
            var words = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--outlook") outlook = true;
                else if (args[i] == "--api" && i + 1 < args.Length) api = args[++i];
                else if (args[i] == "--file" && i + 1 < args.Length) file = args[++i];
                else words.Add(args[i]);
            }
            // The file wins over words, and words win over DefaultText.
            var text = file != null ? File.ReadAllText(file) : words.Count > 0 ? string.Join(" ", words) : DefaultText;

            // Without --api a local server is started and its address used; with --api nothing
            // starts and server stays null.
            var server = api == null ? new SdkServer.ApiServer().Start() : null;
            var baseUrl = api ?? server.BaseUrl;
            Console.WriteLine(server != null ? "Server stand-in started at " + baseUrl : "Using the server at " + baseUrl);
            var settings = PritenoSettings.Instance;
            // Both overrides are saved so the user's values can be put back after the run.
            var (oldApi, oldWebsite) = (settings.ApiBasePathOverride, settings.PritenoWebsitePathOverride);
            settings.ApiBasePathOverride = baseUrl;
            settings.PritenoWebsitePathOverride = baseUrl;

            if (outlook) RunOutlook(text);
            else RunWord(text, settings);

            // Leaves the user's settings file as it was, not pointing at a server that is about to stop.
            if (AuthenticationService.Current.IsSignedIn) AuthenticationService.Current.SignOut();
            // The old values are restored after signing out, then Save writes them to the settings
            // file.
            settings.ApiBasePathOverride = oldApi;
            settings.PritenoWebsitePathOverride = oldWebsite;
            settings.Save();
            // Disposed last, once the settings no longer point at it.
            server?.Dispose();
            Console.WriteLine("Done.");
            return 0;
        }

        /// <summary>
        /// Follows the order Word drives an add-in: make and draw the ribbon, load it, ask its
        /// getters, start the add-in, press buttons, call the services directly, shut down.
        /// </summary>
        private static void RunWord(string text, PritenoSettings settings)
        {
            var word = WordApplication.WithDocument(text);
            var document = (WordDocument)word.ActiveDocument;
            var window = word.ActiveWindow;
            Console.WriteLine($"Word stand-in: '{document.Name}', {document.Length} characters, window {window.Hwnd:X}");

            var addIn = new MiviDor.ThisAddIn(word, new CustomTaskPaneCollection());
            var ribbon = (WordRibbon)addIn.CreateRibbonExtensibilityObject();
            PrintRibbon("Microsoft.Word.Document", ribbon.GetCustomUI("Microsoft.Word.Document"));
            Step("Word calls OnRibbonLoad", () => ribbon.OnRibbonLoad(new RibbonUI()));
            // The first report in the menu built from the user's settings supplies the id and name
            // the button carries.
            var report = MainRibbonMenuUtil.GetDynMenuItems(settings.IsEnterprise, settings.ShowFinancialReport, true, false).First();
            // Each control carries the Word window as its context.
            Control On(string id, string tag = null) => new Control { Id = id, Context = window, Tag = tag };
            PrintGetters(ribbon, On);

            // The result only changes the messages below; the buttons are pressed either way.
            var started = Startup(() => addIn.ThisAddIn_Startup(null, EventArgs.Empty),
                Stops + "no analysis manager for the Word window, no task pane. The jobs whose next step is a WPF view\n" +
                "stop with it: realtime checking, reports into the sidebar, summary/critique/inspiration windows,\n" +
                "word cloud, settings, sign-in dialogs.");

            Console.WriteLine("\n== The user presses ribbon buttons" + (started ? "" : " (no started window manager: each finds no analysis manager and does nothing)"));
            // The control's tag joins the report id and name with ';'.
            Step($"RunReportFromPwaTab '{report.id};{report.name}'", () => ribbon.RunReportFromPwaTab(On(report.id, report.id + ";" + report.name)));
            Step("ToggleRealTime", () => ribbon.ToggleRealTime(On("ToggleRealTimeButton")));
            Step("GetToggleRealTimeLabel", () => Console.WriteLine("  GetToggleRealTimeLabel -> " + ribbon.GetToggleRealTimeLabel(On("ToggleRealTimeButton"))), quiet: true);
            Step("ClearHighlights", () => ribbon.ClearHighlights(On("ClearReportButton")));

            Console.WriteLine("\n== Below the windows: the add-in's own services, as the start registers them (no UI)");
            // started tells the service calls whether registration must be done by hand.
            Step("sign-in, analysis and summary", () => AnalyzeAndSummarize(document, started));

            Console.WriteLine("\n== ThisAddIn_Shutdown");
            Step("ThisAddIn_Shutdown", () => addIn.ThisAddIn_Shutdown(null, EventArgs.Empty));
        }

        // Outlook's part: a mail open in an inspector, its body a Word document holding the text.
        private static void RunOutlook(string text)
        {
            // One mail open in an inspector, its body a Word document holding the text.
            var outlook = new OutlookApplication();
            var inspector = outlook.OpenMail("Example mail", text);
            Console.WriteLine($"Outlook stand-in: '{inspector.Caption}' open in an inspector, its body a Word document of {inspector.Mail.Editor.Length} characters");

            var addIn = new SyneDex.Project.ThisAddIn(outlook, new CustomTaskPaneCollection());
            var ribbon = (OutlookRibbon)addIn.CreateRibbonExtensibilityObject();
            // Both ribbons Outlook can ask for: the compose inspector's and the explorer's.
            foreach (var id in new[] { "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Explorer" })
                PrintRibbon(id, ribbon.GetCustomUI(id));
            Step("Outlook calls Ribbon_Load", () => ribbon.Ribbon_Load(new RibbonUI()));
            // Context is the inspector, the object OutlookWindowManager.GetWindow matches by
            // reference.
            Control On(string id, string tag = null) => new Control { Id = id, Context = inspector, Tag = tag };

            Console.WriteLine("\n== Getters Outlook calls to draw the ribbons (Context = the inspector, or the explorer)");
            var getters = new (string, Func<object>)[]
            {
                ("GetRibbonLabel", () => ribbon.GetRibbonLabel(On("AddInTab"))),
                ("HasDocument (inspector)", () => ribbon.HasDocument(On("ToggleRealTimeButton"))),
                ("HasDocument (explorer, no inline answer)", () => ribbon.HasDocument(new Control { Id = "ToggleRealTimeButtonL", Context = outlook.Explorer })),
                ("GetToggleRealTimeLabel", () => ribbon.GetToggleRealTimeLabel(On("ToggleRealTimeButton"))),
                ("GetWordCloudButtonVisible", () => ribbon.GetWordCloudButtonVisible(On("WordCloudReportButton"))),
                ("GetSendFeedbackButtonVisible", () => ribbon.GetSendFeedbackButtonVisible(On("SendFeedbackButton"))),
                ("Plagiarism_GetVisible", () => ribbon.Plagiarism_GetVisible(On("plagiarism"))),
            };
            // quiet: each getter prints its own result line, so no 'returned' line follows.
            foreach (var (name, get) in getters)
                Step(name, () => Console.WriteLine($"  {name} -> {get()}"), quiet: true);

            var started = Startup(() => addIn.ThisAddIn_Startup(null, EventArgs.Empty),
                Stops + "no analysis manager for the mail body, no task pane. The jobs whose next step is a WPF view stop\n" +
                "with it: realtime checking, reports into the sidebar, word cloud, settings, sign-in dialogs.");

            Console.WriteLine("\n== The user presses ribbon buttons" + (started ? "" : " (no started window manager: each finds no analysis manager and does nothing)"));
            // Tags join the report id and name with ';'.
            Step("RunReport 'grammar;Grammar'", () => ribbon.RunReport(On("grammar", "grammar;Grammar")));
            Step("RunReport 'wordcloud;Word Cloud'", () => ribbon.RunReport(On("WordCloudReportButton", "wordcloud;Word Cloud")));
            Step("ToggleRealTime", () => ribbon.ToggleRealTime(On("ToggleRealTimeButton")));
            Step("ClearHighlights", () => ribbon.ClearHighlights(On("ClearReportButton")));

            Console.WriteLine("\n== ThisAddIn_Shutdown");
            Step("ThisAddIn_Shutdown", () => addIn.ThisAddIn_Shutdown(null, EventArgs.Empty));
        }

        /// <summary>
        /// Opening of the message printed when startup stops; each host appends what stops with it.
        /// </summary>
        private const string Stops = "The start stops there: Mono can't compile OfficeAddIn.StartShared, the start both add-ins share\n" +
                                     "(it makes the WPF application), so the add-in's constructor goes no further: no window manager,\n";

        // Runs ThisAddIn_Startup; where it stops for want of WPF, says so and what stops with it.
        private static bool Startup(Action startup, string stops)
        {
            Console.WriteLine("\n== ThisAddIn_Startup");
            // Only failures traced to WPF assemblies are caught and turned into false; any other
            // exception leaves Main unhandled and ends the run.
            try
            {
                startup();
                Console.WriteLine("  ThisAddIn_Startup: returned");
                return true;
            }
            catch (Exception ex) when (Chain(ex).Any(IsMissingWpf))
            {
                Console.WriteLine("  ThisAddIn_Startup: " + Describe(ex));
                Console.WriteLine(stops);
                return false;
            }
        }

        private static void PrintRibbon(string ribbonId, string customUI)
        {
            Console.WriteLine($"\n== GetCustomUI(\"{ribbonId}\")");
            // The ribbon XML is walked by local names, so it works whichever customUI namespace
            // the document uses.
            var xml = XDocument.Parse(customUI);
            // The add-in reads the Office version off the running executable, which here is not Word.
            Console.WriteLine($"(host executable version {ManagedOffice.OfficeVersion.Version}: customUI schema {xml.Root.Name.NamespaceName})");
            // An attribute that isn't there reads as null through the string cast.
            string A(XElement e, string name) => (string)e.Attribute(name);
            foreach (var tab in xml.Descendants().Where(e => e.Name.LocalName == "tab"))
            {
                Console.WriteLine($"tab {A(tab, "id") ?? A(tab, "idMso")}");
                foreach (var group in tab.Elements().Where(e => e.Name.LocalName == "group"))
                {
                    // The visibility note appears only when the group has a getVisible callback.
                    Console.WriteLine($"  group {A(group, "id")}" + (A(group, "getVisible") is string v ? $" [visible: {v}]" : ""));
                    foreach (var c in group.Elements())
                    {
                        // A fixed label is printed as it is; a computed one shows its callback
                        // name in parentheses, and '()' if there is neither.
                        var label = A(c, "label") ?? "(" + A(c, "getLabel") + ")";
                        // Menus print their buttons as a count plus the distinct callbacks, e.g.
                        // five buttons sharing onAction X print '5 items -> X'.
                        var items = c.Elements().Where(e => e.Name.LocalName == "button").ToList();
                        Console.WriteLine($"    {c.Name.LocalName} {label}" + (A(c, "onAction") is string a ? " -> " + a : "") +
                                          (items.Count > 0 ? $": {items.Count} items -> {string.Join(", ", items.Select(b => A(b, "onAction")).Distinct())}" : ""));
                    }
                }
            }
            // Only Word's ribbon carries context menus.
            if (ribbonId == "Microsoft.Word.Document")
                Console.WriteLine($"contextMenus: {xml.Descendants().Count(e => e.Name.LocalName == "contextMenu")} menus with 'Create Snippet' -> CreateSnippet");
        }

        /// <summary>
        /// Each getter runs as its own step, so one failure doesn't stop the rest.
        /// </summary>
        private static void PrintGetters(WordRibbon ribbon, Func<string, string, Control> on)
        {
            Console.WriteLine("\n== Getters Word calls to draw the ribbon (Context = the Word window)");
            var getters = new (string, Func<object>)[]
            {
                ("GetRibbonLabel", () => ribbon.GetRibbonLabel(on("LegacyGroup", null))),
                ("GetToggleRealTimeLabel", () => ribbon.GetToggleRealTimeLabel(on("ToggleRealTimeButton", null))),
                ("GetButtonEnabled(ToggleRealTimeButton)", () => ribbon.GetButtonEnabled(on("ToggleRealTimeButton", null))),
                ("GetGroupVisibility(CommonGroup)", () => ribbon.GetGroupVisibility(on("CommonGroup", null))),
                ("GetGroupVisibility(LegacyGroup)", () => ribbon.GetGroupVisibility(on("LegacyGroup", null))),
                ("GetWordCloudButtonVisible", () => ribbon.GetWordCloudButtonVisible(on("WordCloudReportButton", "wordcloud;Word Cloud"))),
                ("GetSendFeedbackButtonVisible", () => ribbon.GetSendFeedbackButtonVisible(on("SendFeedbackButton", null))),
                ("Critique_GetVisible", () => ribbon.Critique_GetVisible(on("critique", "critique;Critique"))),
                ("Plagiarism_GetVisible", () => ribbon.Plagiarism_GetVisible(on("Plagiarism", null))),
                ("Inspiration_GetVisible", () => ribbon.Inspiration_GetVisible(on("RunInspirationMenu", null))),
                ("PurchaseButton_GetVisible", () => ribbon.PurchaseButton_GetVisible(on("PurchaseButton", null))),
                ("CreateSnippet_GetVisible", () => ribbon.CreateSnippet_GetVisible(on("CreateSnippet", null))),
            };
            var failed = false;
            // failed stays true once any getter has failed.
            foreach (var (name, get) in getters)
                failed |= !Step(name, () => Console.WriteLine($"  {name} -> {get()}"), quiet: true);
            if (failed)
                Console.WriteLine("  (WordAnalysisManager holds WPF windows: Mono fails the first call that touches it and lets later calls through)");
        }

        /// <summary>
        /// Signs in against the server's auth API, then calls the text and summary services
        /// directly, without going through any window.
        /// </summary>
        private static void AnalyzeAndSummarize(WordDocument document, bool started)
        {
            // Credentials come from environment variables, with built-in fallbacks.
            var user = Environment.GetEnvironmentVariable("SDKSERVER_USER") ?? "writer@example.com";
            var password = Environment.GetEnvironmentVariable("SDKSERVER_PASSWORD") ?? "stand-in-password";
            var auth = PwaApiFactory.AuthApi().Authenticate(new AuthRequest(user, password, "Office"));
            if (!MelmeFen.Utils.TaskRunner.Instance.IsStarted) MelmeFen.Utils.TaskRunner.Instance.Start(); // the start would have done it
            AuthenticationService.Current.SignIn(auth.SessionId.Value, auth.SessionName, auth.UserDetails);
            Console.WriteLine($"  signed in as {user}: session {auth.SessionId}");
            // Without a successful startup the services are configured here, so that the
            // ITextService lookup below can find one.
            if (!started) Configuration.Configure(false);

            var response = SimpleIoc.Default.GetInstance<ITextService>()
                .AnalyzeAsync(new TextAnalysisRequest(document.Text, new List<TextFormatting>(), false, null,
                    (TextAnalysisRequest.StyleEnum)PritenoSettings.Instance.WritingStyle)).GetAwaiter().GetResult();
            Console.WriteLine($"  ITextService.AnalyzeAsync: {response.Tags.Count} tags");
            foreach (var tag in response.Tags)
            {
                // Tag ends are inclusive, hence +1 for the range end: a tag at 0-2 reads Range(0,
                // 3), three characters. The positions are boxed because Word's Range takes them by
                // ref.
                object s = tag.StartPos.Value, e = tag.EndPos.Value + 1;
                Console.WriteLine($"    {tag.Category,-14} {tag.StartPos,4}-{tag.EndPos,-4} \"{document.Range(ref s, ref e).Text}\"  {tag.Hint}");
            }

            // Built as 005's WordAnalysisManager.DoSummary2n builds it; the stand-in has no document type or language.
            var request = new SummaryAnalysisRequest(document.Text, new List<TextFormatting>(),
                new AnalysisSettings(11, 18, 30, 25, 40, 3, 15.0, 4.0, 2.0, 30.0, 0.0, 0.6, 6.0),
                null, null, true, null, null, PritenoSettings.Instance.WritingStyle, null, ApiLanguageEnum.eLangUndefined);
            var summary = PwaApiFactory.SummaryApi().PostAsync(request).GetAwaiter().GetResult();
            // The summary is HTML: tags become spaces, whitespace runs collapse to one, and
            // entities are decoded last, e.g. '<p>A&amp;B</p>' prints 'A&B'. Null text prints
            // empty.
            var plain = Regex.Replace(Regex.Replace(summary.Text ?? "", "<[^>]+>", " "), @"\s+", " ").Trim();
            Console.WriteLine("  SummaryApi.PostAsync (the summary window's content): " + System.Net.WebUtility.HtmlDecode(plain));
        }

        // Runs one step; a missing WPF runtime is reported as such, anything else as the error it is.
        private static bool Step(string name, Action action, bool quiet = false)
        {
            try
            {
                action();
                if (!quiet) Console.WriteLine($"  {name}: returned");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"  {name}: {Describe(ex)}");
                return false;
            }
        }

        /// <summary>
        /// The first exception in the inner chain that points at WPF decides the wording; otherwise
        /// the outer exception is described.
        /// </summary>
        private static string Describe(Exception ex)
        {
            var wpf = Chain(ex).FirstOrDefault(IsMissingWpf);
            return wpf != null
                ? $"needs WPF, which this runtime lacks ({wpf.GetType().Name}: {FirstLine(wpf.Message)})"
                : $"failed ({ex.GetType().Name}: {FirstLine(ex.Message)})";
        }

        /// <summary>
        /// The exception followed by each inner one, outermost first.
        /// </summary>
        private static IEnumerable<Exception> Chain(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException) yield return ex;
        }

        /// <summary>
        /// A file or type load failure whose message, or file name when there is one, mentions
        /// PresentationFramework or PresentationCore.
        /// </summary>
        private static bool IsMissingWpf(Exception ex) =>
            (ex is FileNotFoundException || ex is TypeLoadException) &&
            Regex.IsMatch(ex.Message + (ex as FileNotFoundException)?.FileName, "Presentation(Framework|Core)");

        /// <summary>
        /// Keeps multi-line messages to one console line.
        /// </summary>
        private static string FirstLine(string s) => s.Split('\n')[0].Trim();
    }
}
