// Stand-in for the vendor's web API server: the data each signed-in user keeps on the server
// (analysis settings, patterns, overused words, ignores, snippets, term base, document types,
// feedback, usage events, in-app messages) held per session, plus the help articles of the rules.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public partial class ApiServer
    {
        /// <summary>Help articles by help id: one for each rule of the text checks, whose tags and goals carry its id.</summary>
        public ConcurrentDictionary<long, ExtendedHelpModel> HelpArticles { get; } = new ConcurrentDictionary<long, ExtendedHelpModel>(
            TextAnalyzer.Rules.Select(rule => new KeyValuePair<long, ExtendedHelpModel>(TextAnalyzer.ArticleOf(rule.HelpId),
                new ExtendedHelpModel { Title = rule.Title, Html = "<p>" + WebUtility.HtmlEncode(rule.Body) + "</p>" })));

        /// <summary>
        /// The in-app messages each new session finds queued (objects with MessageId, Html and Payload, the JSON text
        /// of the message's conditions), filled from the JSON array in SDKSERVER_INAPP_MESSAGES.
        /// </summary>
        public List<JObject> InAppMessages { get; } = JArray.Parse(Environment.GetEnvironmentVariable("SDKSERVER_INAPP_MESSAGES") ?? "[]").Cast<JObject>().ToList();

        /// <summary>Highest grade level each category of document type aims for; a category not listed aims as General does.</summary>
        private static readonly Dictionary<string, int> GradeByCategory = new Dictionary<string, int> { ["General"] = 9, ["Creative"] = 7 };

        [Routes]
        private void MapUserDataRoutes()
        {
            Map("GET", "/v1/settings", r => Locked(r, (AnalysisSettingsResponse s) => s, NewSettings));
            Map("PUT", "/v1/settings", r => Locked(r, (AnalysisSettingsResponse s) => MergeSettings(s, r.BodyAs<SaveAnalysisSettingsRequest>()), NewSettings));
            Map("GET", "/v1/settings/patterns", r => Locked(r, (List<UserPatternModel> l) => l.ToList()));
            Map("POST", "/v1/settings/patterns", r => Locked(r, (List<UserPatternModel> l) => Add(l, r.BodyAs<List<UserPatternModel>>())));
            Map("POST", "/v1/settings/patterns/delete", r => Locked(r, (List<UserPatternModel> l) =>
                RemoveWhere(l, r.BodyAs<List<UserPatternModel>>(), (a, b) => a.Pattern == b.Pattern && a.PatternCategoryId == b.PatternCategoryId)));
            Map("GET", "/v1/settings/patterncategories", r => new List<PatternCategoryModel>
            {
                new PatternCategoryModel { Id = 1, Name = "House style", InternalReportName = "housestyle" }
            });
            Map("GET", "/v1/settings/overusedwords", r => Locked(r, (List<UserOverusedWordModel> l) => l.ToList()));
            Map("POST", "/v1/settings/overusedwords", r => Locked(r, (List<UserOverusedWordModel> l) => Add(l, r.BodyAs<List<UserOverusedWordModel>>())));
            Map("POST", "/v1/settings/overusedwords/delete", r => Locked(r, (List<UserOverusedWordModel> l) =>
                RemoveWhere(l, r.BodyAs<List<UserOverusedWordModel>>(), (a, b) => a.Words == b.Words)));
            Map("POST", "/v1/settings/ignorepatterns", r => Locked(r, (List<IgnorePattern> l) => Add(l, new List<IgnorePattern> { r.BodyAs<IgnorePattern>() })));
            Map("POST", "/v1/settings/contextignores", r => Locked(r, (List<ContextIgnore> l) => Add(l, new List<ContextIgnore> { r.BodyAs<ContextIgnore>() })));

            Map("GET", "/v1/snippets", r => Locked(r, (List<SnippetFolderItemModel> l) => WithETag(r, l)));
            Map("POST", "/v1/snippets", r => Locked(r, (List<SnippetFolderItemModel> l) =>
            {
                var added = r.BodyAs<List<SnippetFolderItemModel>>();
                added.ForEach(x => x.Folder = r.Headers["DefaultFolder"] ?? x.Folder);
                l.AddRange(added);
                return added;
            }));
            Map("GET", "/v1/termbase", r => Locked(r, (List<TermBaseItemModel> l) => WithETag(r, l)));

            Map("GET", "/v1/documenttypes", r => Locked(r, (List<DocumentTypeModel> l) => l.ToList(), NewDocumentTypes));
            Map("GET", "/v1/documenttypes/goals", r => Locked(r, (List<DocumentTypeModel> l) => l.Select(GoalOf).ToList(), NewDocumentTypes));

            Map("GET", "/v1/help/{helpId}", r => HelpArticles.TryGetValue(long.Parse(r.PathParams["helpId"]), out var article)
                ? article
                : throw new HttpError(404, "No help article " + r.PathParams["helpId"]));

            Map("POST", "/v1/feedback", r => Locked(r, (List<JObject> l) => Add(l, new List<JObject> { JObject.Parse(r.Body) })));
            Map("POST", "/v1/editactions/app", r => Locked(r, (List<JObject> l) => Add(l, new List<JObject> { JObject.Parse(r.Body) }), null, "appActions"));
            Map("POST", "/v1/editactions", r => Locked(r, (List<EditActionRequest> l) => Add(l, new List<EditActionRequest> { r.BodyAs<EditActionRequest>() })));
            Map("POST", "/v1/metrics/daily", r => Locked(r, (List<JObject> l) => Add(l, new List<JObject> { JObject.Parse(r.Body) }), null, "dailyMetrics"));

            // In-app messages: the session's queue (InAppMessages when it began); events are recorded.
            Map("GET", "/v1/inapp/next", r => Locked(r, (Queue<JObject> q) => q.Count > 0 ? q.Peek() : null, NewInAppQueue));
            foreach (var action in new[] { "open", "click", "close" })
                Map("POST", "/v1/inapp/" + action, r => Locked(r, (List<InAppMessageActionRequest> l) => Add(l, new List<InAppMessageActionRequest> { r.BodyAs<InAppMessageActionRequest>() }), null, "inapp-" + action));
            Map("POST", "/v1/inapp/consume", r => Locked(r, (Queue<JObject> q) =>
            {
                var id = r.BodyAs<InAppMessageActionRequest>().MessageId;
                if (q.Count > 0 && (string)q.Peek()["MessageId"] == id)
                    q.Dequeue();
                return null;
            }, NewInAppQueue));
        }

        private Queue<JObject> NewInAppQueue() => new Queue<JObject>(InAppMessages.Select(m => (JObject)m.DeepClone()));

        /// <summary>Runs an action on one piece of the caller's session state under its lock.</summary>
        private static object Locked<T>(ServerRequest r, Func<T, object> action, Func<T> create = null, string key = null) where T : class, new()
        {
            var state = (T)r.Session.Items.GetOrAdd(key ?? typeof(T).FullName, _ => create != null ? create() : new T());
            lock (state)
                return action(state);
        }

        private static object Add<T>(List<T> list, List<T> items)
        {
            list.AddRange(items);
            return null;
        }

        private static object RemoveWhere<T>(List<T> list, List<T> items, Func<T, T, bool> same)
        {
            list.RemoveAll(x => items.Any(y => same(x, y)));
            return null;
        }

        /// <summary>200 with the list and its ETag, or 304 when If-None-Match names the same ETag.</summary>
        private static HttpResult WithETag<T>(ServerRequest r, List<T> list)
        {
            string etag;
            using (var sha = SHA1.Create())
                etag = "\"" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(list)))).Replace("-", "") + "\"";
            var result = r.Headers["If-None-Match"] == etag ? new HttpResult(304, new byte[0], "text/plain") : HttpResult.Json(list);
            result.Headers["ETag"] = etag;
            return result;
        }

        private static AnalysisSettingsResponse NewSettings() => new AnalysisSettingsResponse
        {
            ComboReports = "", DefaultReports = "", MaximumRepeatCharacterDistance = 500, MinimumPhraseOccurrences = 2,
            MinimumPhraseWordLength = 3, ShowCliches = true, ShowDiction = true, ShowRedundant = true, ShowVague = true
        };

        private static object MergeSettings(AnalysisSettingsResponse s, SaveAnalysisSettingsRequest n)
        {
            s.ComboReports = n.ComboReports ?? s.ComboReports;
            s.DefaultReports = n.DefaultReports ?? s.DefaultReports;
            s.MaximumRepeatCharacterDistance = n.MaximumRepeatCharacterDistance ?? s.MaximumRepeatCharacterDistance;
            s.MinimumPhraseOccurrences = n.MinimumPhraseOccurrences ?? s.MinimumPhraseOccurrences;
            s.MinimumPhraseWordLength = n.MinimumPhraseWordLength ?? s.MinimumPhraseWordLength;
            s.ShowCliches = n.ShowCliches ?? s.ShowCliches;
            s.ShowDiction = n.ShowDiction ?? s.ShowDiction;
            s.ShowRedundant = n.ShowRedundant ?? s.ShowRedundant;
            s.ShowVague = n.ShowVague ?? s.ShowVague;
            s.BlockSendingAngryEmails = n.BlockSendingAngryEmails ?? s.BlockSendingAngryEmails;
            return null;
        }

        private static List<DocumentTypeModel> NewDocumentTypes() => new List<DocumentTypeModel>
        {
            new DocumentTypeModel { Id = 1, DisplayName = "General", CategoryDisplayName = "General", StyleString = "G" },
            new DocumentTypeModel { Id = 2, DisplayName = "Short story", CategoryDisplayName = "Creative", StyleString = "SHORTSTORIES" }
        };

        /// <summary>
        /// Each document type's readability goal, on the client's scale: the grade level (which it counts from 5) at most
        /// the grade the type's category aims for, close up to two grades above.
        /// </summary>
        private static DocumentTypeGoalModel GoalOf(DocumentTypeModel type)
        {
            var grade = GradeByCategory.TryGetValue(type.CategoryDisplayName ?? "", out var g) ? g : GradeByCategory["General"];
            return new DocumentTypeGoalModel
            {
                Id = type.Id, DocumentTypeId = type.Id, DisplayName = "Readability",
                GoalCalculation = DocumentTypeGoalModel.GoalCalculationEnum.FleschKincaid,
                ComparisonType = DocumentTypeGoalModel.ComparisonTypeEnum.LessThanInclusive,
                GoalMinBound = 5, GoalMaxBound = 18, GoalUpperBound = grade, GoalUpperCloseBound = grade + 2,
                DescriptionGood = $"Easy to read for {type.DisplayName}: grade {grade} or below.",
                DescriptionTooHigh = "Hard to read: use shorter sentences and words.",
                IsSummaryOnly = false, Priority = 1, ReportNames = "readability", HelpId = TextAnalyzer.ArticleOf("readability")
            };
        }
    }
}
