// Stand-in for the vendor's web API server: rephrase, main tones, generated text ("Sparks"),
// the stored-report archive and manuscript reports. Rephrase and generated text are computed
// from the sent text within a free daily allowance per session; paid credits are always zero.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public partial class ApiServer
    {
        public int FreeDailyRephrases { get; set; } = 10;
        public int FreeDailySparks { get; set; } = 5;

        /// <summary>ExternalTagDiff.Operation values: a run kept from the sent text, and a new run.</summary>
        public const int DiffUnchanged = 0, DiffRequired = 1;

        private static readonly Regex Fillers = new Regex(@"\b(very|really|just|quite|actually|basically|simply|totally|literally)\s+", RegexOptions.IgnoreCase);

        private static readonly string[,] Contractions =
        {
            { "do not", "don't" }, { "does not", "doesn't" }, { "did not", "didn't" }, { "is not", "isn't" }, { "are not", "aren't" },
            { "cannot", "can't" }, { "will not", "won't" }, { "it is", "it's" }, { "I am", "I'm" }, { "we are", "we're" },
            { "they are", "they're" }, { "you are", "you're" }
        };

        private class ReportArchive
        {
            public readonly List<ReportHistoryItem> Items = new List<ReportHistoryItem>();
            public readonly Dictionary<string, string> Html = new Dictionary<string, string>();
        }

        private class DailyUse
        {
            public DateTime Day;
            public int Used;
        }

        [Routes]
        private void MapWritingRoutes()
        {
            Map("POST", "/v1/rephrase", r => Rephrase(r.BodyAs<RephraseRequest>(), Locked(r, (DailyUse u) => u, null, "rephraseUse") as DailyUse));
            Map("POST", "/v1/tones/main", r => MainTones(r.BodyAs<GetMainTonesRequest>()));
            Map("POST", "/v1/smarttemplate", r => SmartTemplate(r.BodyAs<SmartTemplateRequest>(), Locked(r, (DailyUse u) => u, null, "sparkUse") as DailyUse));

            Map("GET", "/v1/reporthistory", r => Locked(r, (ReportArchive a) => a.Items.ToList()));
            Map("POST", "/v1/reporthistory/rename", r => Locked(r, (ReportArchive a) =>
                Each(a, r.BodyAs<List<ReportHistoryItem>>().Select(x => (x.Id, x.Name)), (item, name) => item.Name = name)));
            Map("POST", "/v1/reporthistory/delete", r => Locked(r, (ReportArchive a) =>
                Each(a, r.BodyAs<List<DeleteByIdModel>>().Select(x => (x.Id, "")), (item, _) => item.IsDeleted = true)));
            Map("POST", "/v1/reporthistory/viewed", r => Locked(r, (ReportArchive a) =>
            {
                var blob = r.BodyAs<MarkAsViewedRequest>().BlobName;
                a.Items.Where(x => x.BlobName == blob).ToList().ForEach(x => x.IsViewed = true);
                return null;
            }));
            Map("POST", "/v1/reporthistory/notified", r => Locked(r, (ReportArchive a) =>
            {
                var blobs = r.BodyAs<MarkAsNotifiedRequest>().BlobNames;
                a.Items.Where(x => blobs == null || blobs.Contains(x.BlobName)).ToList().ForEach(x => x.IsUserNotified = true);
                return null;
            }));
            Map("GET", "/v1/reporthistory/notification", r => Locked(r, (ReportArchive a) => new ReportHistoryNotification
            {
                Items = a.Items.Where(x => x.Status == ReportHistoryItemStatus.Ready && !x.IsUserNotified && !x.IsDeleted)
                    .Select(x => new ReportHistoryNotificationItem
                    {
                        BlobName = x.BlobName, ReportName = x.ReportName, Status = x.Status, IsViewed = x.IsViewed, IsUserNotified = x.IsUserNotified
                    }).ToList()
            }));
            Map("POST", "/v1/reporthistory/contents", r => Locked(r, (ReportArchive a) =>
                a.Html.TryGetValue(r.BodyAs<ReportHistoryItemRequest>().BlobName ?? "", out var html)
                    ? new ReportHistoryItemContents { Html = WithDockButton(html) }
                    : throw new HttpError(404, "No such report")));

            // A manuscript report is paid for with AI credits, and the plan has none.
            Map("POST", "/v1/manuscriptanalysis", r => throw new HttpError(402, "No credits left"));
        }

        /// <summary>Files a finished report in the session's archive, where list and notification calls see it.</summary>
        public ReportHistoryItem AddStoredReport(ServerSession session, string reportName, string reportSubName, string name, string html)
        {
            var archive = (ReportArchive)session.Items.GetOrAdd(typeof(ReportArchive).FullName, _ => new ReportArchive());
            lock (archive)
            {
                var item = new ReportHistoryItem
                {
                    Id = archive.Items.Count + 1, Name = name, ReportName = reportName, ReportSubName = reportSubName,
                    BlobName = Guid.NewGuid().ToString("N"), Status = ReportHistoryItemStatus.Ready, ReportRunDateTime = DateTime.UtcNow
                };
                archive.Items.Add(item);
                archive.Html[item.BlobName] = html;
                return item;
            }
        }

        /// <summary>A stored report's page carries a button that docks it in the sidebar: it posts the message the add-in's report view handles.</summary>
        private static string WithDockButton(string html)
        {
            var end = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            return html.Insert(end < 0 ? html.Length : end,
                "<button onclick='window.chrome.webview.postMessage({\"type\":\"html-report-collapse-to-sidebar\"})'>Dock in sidebar</button>");
        }

        private static object Each(ReportArchive archive, IEnumerable<(long Id, string Value)> changes, Action<ReportHistoryItem, string> apply)
        {
            foreach (var change in changes)
                archive.Items.Where(x => x.Id == change.Id).ToList().ForEach(x => apply(x, change.Value));
            return null;
        }

        /// <summary>Takes one use of today's allowance; false when it is used up.</summary>
        private static bool TryUse(DailyUse use, int allowance, out int used)
        {
            lock (use)
            {
                if (use.Day != DateTime.UtcNow.Date)
                {
                    use.Day = DateTime.UtcNow.Date;
                    use.Used = 0;
                }
                if (use.Used < allowance)
                    use.Used++;
                else
                {
                    used = use.Used;
                    return false;
                }
                used = use.Used;
                return true;
            }
        }

        private RephraseResponse Rephrase(RephraseRequest request, DailyUse use)
        {
            var text = request.Text ?? "";
            if (text.Trim().Length == 0)
                return new RephraseResponse { ResponseCode = 400, Error = "No text to rephrase." };
            var shorter = Fillers.Replace(text, "");
            var suggestions = new[] { shorter, Contract(text, false), Contract(text, true), Contract(shorter, true) }
                .Where(x => x != text).Distinct().Take(request.SuggestionCount > 0 ? request.SuggestionCount.Value : 3).ToList();
            if (!TryUse(use, FreeDailyRephrases, out var used))
                return new RephraseResponse { ResponseCode = 402, Error = "No credits left", RemainingCredits = 0, CreditsUsedToday = used };
            return new RephraseResponse
            {
                ResponseCode = 200,
                Tag = new ExternalTag
                {
                    Id = Guid.NewGuid().ToString("N"), StartPos = 0, EndPos = text.Length - 1, Report = "rephrase", Category = "Rephrase",
                    HelpId = request.Model, RephraseModel = request.Model, RephraseContext = request.Context,
                    Suggestions = suggestions, SuggestionsDiffs = suggestions.Select(x => Diff(text, x)).ToList()
                },
                RemainingCredits = FreeDailyRephrases - used,
                CreditsUsedToday = used
            };
        }

        /// <summary>Writes the contracted forms (toShort) or the full forms, keeping a leading capital.</summary>
        private static string Contract(string text, bool toShort)
        {
            for (var i = 0; i < Contractions.GetLength(0); i++)
            {
                var from = Contractions[i, toShort ? 0 : 1];
                var to = Contractions[i, toShort ? 1 : 0];
                text = Regex.Replace(text, @"\b" + Regex.Escape(from) + @"\b", m =>
                    char.IsUpper(m.Value[0]) ? char.ToUpperInvariant(to[0]) + to.Substring(1) : to, RegexOptions.IgnoreCase);
            }
            return text;
        }

        /// <summary>The suggestion as runs: words kept from the text (longest common subsequence) and new words.</summary>
        private static List<ExternalTagDiff> Diff(string text, string suggestion)
        {
            var a = Regex.Split(text, @"(\s+)");
            var b = Regex.Split(suggestion, @"(\s+)");
            var lcs = new int[a.Length + 1, b.Length + 1];
            for (var i = a.Length - 1; i >= 0; i--)
                for (var j = b.Length - 1; j >= 0; j--)
                    lcs[i, j] = a[i] == b[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
            var runs = new List<ExternalTagDiff>();
            for (int i = 0, j = 0; j < b.Length;)
            {
                int op;
                if (i < a.Length && a[i] == b[j]) { op = DiffUnchanged; i++; }
                else if (i < a.Length && lcs[i + 1, j] >= lcs[i, j + 1]) { i++; continue; }
                else op = DiffRequired;
                if (runs.Count > 0 && runs[runs.Count - 1].Operation == op)
                    runs[runs.Count - 1].Text += b[j];
                else
                    runs.Add(new ExternalTagDiff { Text = b[j], Operation = op });
                j++;
            }
            return runs;
        }

        /// <summary>The tones with the highest mean score over the paragraphs: at most three, each at least half the top mean.</summary>
        private static GetMainTonesResponse MainTones(GetMainTonesRequest request)
        {
            var paragraphs = request.Paragraphs ?? new List<ParagraphStats>();
            var means = paragraphs.SelectMany(p => p.Stats ?? new List<ToneStat>())
                .Where(s => s.StatTypeString != null)
                .GroupBy(s => s.StatTypeString)
                .Select(g => new ToneStat(g.Key, g.Sum(s => s.Value ?? 0) / Math.Max(1, paragraphs.Count)))
                .Where(s => s.Value > 0)
                .OrderByDescending(s => s.Value)
                .ToList();
            var top = means.FirstOrDefault()?.Value ?? 0;
            return new GetMainTonesResponse { MainTones = means.Where(s => s.Value >= top / 2).Take(3).ToList() };
        }

        private SmartTemplateResponse SmartTemplate(SmartTemplateRequest request, DailyUse use)
        {
            string text = null;
            request.Context?.TryGetValue("Text", out text);
            var bundle = new SparksBundle { Type = SparksBundle.TypeEnum.Free, IsActive = true, AllowedCredits = FreeDailySparks };
            var response = new SmartTemplateResponse { Bundles = new List<SparksBundle> { bundle } };
            if (string.IsNullOrWhiteSpace(text))
            {
                response.Error = "No text to work with.";
                return response;
            }
            var ok = TryUse(use, FreeDailySparks, out var used);
            bundle.RemainingCredits = FreeDailySparks - used;
            if (!ok)
            {
                response.AnalysisStatus = SmartTemplateResponse.AnalysisStatusEnum.InsufficientCredits;
                return response;
            }
            var name = (request.TemplateName ?? "").ToLowerInvariant();
            response.AnalysisStatus = SmartTemplateResponse.AnalysisStatusEnum.Success;
            response.Results = new List<string>
            {
                name.Contains("title") || name.Contains("headline") ? Title(text)
                : name.Contains("rephrase") || name.Contains("rewrite") || name.Contains("shorten") ? Contract(Fillers.Replace(text, ""), true)
                : KeySentences(text, 2)
            };
            return response;
        }

        private static readonly Regex Words = new Regex(@"[A-Za-z][A-Za-z'-]{3,}");

        private static Dictionary<string, int> WordCounts(string text) =>
            Words.Matches(text).Cast<Match>().GroupBy(m => m.Value.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.Count());

        /// <summary>The three most frequent longer words, capitalised.</summary>
        private static string Title(string text) =>
            string.Join(" ", WordCounts(text).OrderByDescending(x => x.Value).ThenBy(x => x.Key).Take(3)
                .Select(x => char.ToUpperInvariant(x.Key[0]) + x.Key.Substring(1)));

        /// <summary>The sentences whose words are most frequent in the whole text, in their original order.</summary>
        private static string KeySentences(string text, int count)
        {
            var counts = WordCounts(text);
            var sentences = Regex.Split(text.Trim(), @"(?<=[.!?])\s+").Where(s => s.Length > 0).ToList();
            var best = sentences.Select((s, i) => (s, i, score: Words.Matches(s).Cast<Match>().Sum(m => counts[m.Value.ToLowerInvariant()])))
                .OrderByDescending(x => x.score).Take(count).OrderBy(x => x.i).Select(x => x.s);
            return string.Join(" ", best);
        }
    }
}
