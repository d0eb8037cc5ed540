// Stand-in for the vendor's web API server: text analysis (polled jobs), summary, critique (filed
// in the report history) and inspiration reports, and the word cloud with the image it then
// serves. Every answer is worked out from the text in the request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public partial class ApiServer
    {
        private const string Jobs = "analysis-jobs";
        private readonly ConcurrentDictionary<string, byte[]> _wordCloudImages = new ConcurrentDictionary<string, byte[]>();

        [Routes]
        private void MapAnalysisRoutes()
        {
            Map("POST", "/v1/text/async", r => StartJob<AsyncResponseTextAnalysisResponse, TextAnalysisResponse>(r,
                () => AnalyzeText(r.BodyAs<TextAnalysisRequest>())));
            Map("GET", "/v1/text/async/{id}", PollJob);
            Map("POST", "/v1/summary/async", r => StartJob<AsyncResponseSummaryAnalysisResponse, SummaryAnalysisResponse>(r,
                () => Reports.Summary(r.BodyAs<SummaryAnalysisRequest>())));
            Map("GET", "/v1/summary/async/{id}", PollJob);
            Map("POST", "/v1/critique", r =>
            {
                var request = r.BodyAs<CritiqueAnalysisRequest>();
                var critique = Reports.Critique(request);
                // Each critique is filed in the session's report history, named after the text's first sentence.
                var name = new TextAnalyzer(request.Text).Sentences.FirstOrDefault()?.Text ?? "Critique";
                AddStoredReport(r.Session, "Critique", null, name.Length > 50 ? name.Substring(0, 50) + "…" : name, critique.Html);
                return critique;
            });
            Map("POST", "/v1/inspiration", r => Reports.Inspiration(r.BodyAs<InspirationAnalysisRequest>()));
            Map("POST", "/v1/wordcloud", r => WordCloud(r.BodyAs<WordCloudRequest>()));
            // The image is shown from the website's root and saved from under the service base path.
            foreach (var root in new[] { "", "/en/Appclick/Office" })
                Map("GET", root + "/wordcloud/{name}", r => _wordCloudImages.TryGetValue(r.PathParams["name"], out var image)
                    ? new HttpResult(200, image, "image/jpeg")
                    : throw new HttpError(404, "No such image"), Access.Anonymous);
        }

        public static TextAnalysisResponse AnalyzeText(TextAnalysisRequest request)
        {
            var analyzer = new TextAnalyzer(request.Text);
            var tags = analyzer.Tags(request.Reports, request.Ignores);
            return new TextAnalysisResponse
            {
                Tags = tags,
                Stats = analyzer.Stats(),
                Summaries = new List<ExternalAnalysisSummary> { Reports.SidebarSummary(analyzer, tags, request.Reports?.FirstOrDefault()) }
            };
        }

        private object StartJob<TAsync, TResult>(ServerRequest request, Func<TResult> work) where TAsync : AsyncResponse<TResult>, new()
        {
            var job = new TAsync { Id = Guid.NewGuid().ToString("N"), Status = "InProgress" };
            request.Session.Get<ConcurrentDictionary<string, object>>(Jobs)[job.Id] = job;
            Task.Run(() =>
            {
                try
                {
                    job.Result = work();
                    job.Status = "Completed";
                }
                catch (Exception e)
                {
                    job.Error = e.Message;
                    job.Status = "Failed";
                }
            });
            return new TAsync { Id = job.Id, Status = "InProgress" };
        }

        private object PollJob(ServerRequest request)
        {
            return request.Session.Get<ConcurrentDictionary<string, object>>(Jobs).TryGetValue(request.PathParams["id"], out var job)
                ? job
                : throw new HttpError(404, "No such job");
        }

        private AsyncResponseWordCloudResponse WordCloud(WordCloudRequest request)
        {
            var analyzer = new TextAnalyzer(request.Text);
            Func<string, string> normalise;
            switch (request.CaseMethod)
            {
                case WordCloudRequest.CaseMethodEnum.UpperCase: normalise = w => w.ToUpperInvariant(); break;
                case WordCloudRequest.CaseMethodEnum.CaseSensitive: normalise = w => w; break;
                case WordCloudRequest.CaseMethodEnum.Lemmatize:
                    normalise = w => w.Length > 3 && w.EndsWith("s", StringComparison.OrdinalIgnoreCase) && !w.EndsWith("ss", StringComparison.OrdinalIgnoreCase)
                        ? w.Substring(0, w.Length - 1).ToLowerInvariant() : w.ToLowerInvariant();
                    break;
                default: normalise = w => w.ToLowerInvariant(); break;
            }
            var words = analyzer.Frequencies(normalise, request.RemoveCommonWords ?? true)
                .Take(request.MaximumWordCount > 0 ? request.MaximumWordCount.Value : 100).ToList();
            if (words.Count == 0)
                throw new HttpError(400, "The text has no words");
            var name = Guid.NewGuid().ToString("N") + ".jpg";
            _wordCloudImages[name] = WordCloudRenderer.Render(words, request);
            return new AsyncResponseWordCloudResponse { Result = new WordCloudResponse { Url = "/wordcloud/" + name } };
        }
    }

    public static class Reports
    {
        public static ExternalAnalysisSummary SidebarSummary(TextAnalyzer analyzer, List<ExternalTag> tags, string reportName)
        {
            var items = tags.GroupBy(t => t.Category).Select(g => new ExternalAnalysisSummaryItem
            {
                Text = $"{g.Count()} × {g.Key}",
                CategoryName = g.Key,
                IsPositive = ExternalAnalysisSummaryItem.IsPositiveEnum.Negative,
                SubItems = g.GroupBy(t => analyzer.Text.Substring(t.StartPos.Value, t.EndPos.Value - t.StartPos.Value + 1).ToLowerInvariant())
                    .Select(s => new ExternalAnalysisSummarySubItem
                    {
                        Text = $"{s.Key} ({s.Count()})",
                        TagIds = s.Select(t => t.Id).ToList(),
                        SubCategory = g.Key,
                        SearchTerm = s.Key
                    }).ToList()
            }).ToList();
            var longIds = tags.Where(t => t.HelpId == "longsentence").ToDictionary(t => t.StartPos.Value, t => t.Id);
            items.Add(new ExternalAnalysisSummaryItem
            {
                Text = $"{analyzer.Sentences.Count} sentences, {analyzer.Words.Count} words",
                CategoryName = "Sentence length",
                IsPositive = longIds.Count == 0 ? ExternalAnalysisSummaryItem.IsPositiveEnum.Positive : ExternalAnalysisSummaryItem.IsPositiveEnum.Negative,
                Graph = new ExternalAnalysisSummaryGraph
                {
                    Name = "Sentence length",
                    Items = analyzer.Sentences.Select((s, i) => new ExternalAnalysisSummaryGraphItem
                    {
                        Label = (i + 1).ToString(),
                        Length = analyzer.WordsIn(s).Count,
                        Id = longIds.TryGetValue(s.Start, out var id) ? id : null,
                        Color = longIds.ContainsKey(s.Start) ? "blue" : "grey",
                        SubCategory = longIds.ContainsKey(s.Start) ? "Long sentence" : null
                    }).ToList()
                }
            });
            return new ExternalAnalysisSummary
            {
                ReportName = reportName ?? "analysis",
                ReportDisplayName = "Writing analysis",
                ReportDescription = $"{tags.Count} suggestions in {analyzer.Words.Count} words",
                SummaryItems = items
            };
        }

        public static SummaryAnalysisResponse Summary(SummaryAnalysisRequest request)
        {
            var analyzer = new TextAnalyzer(request.Text);
            var ignores = request.Ignores ?? new List<string>();
            var tags = analyzer.Tags(null, ignores);
            var longLimit = request.Settings?.LongSentenceLength ?? TextAnalyzer.LongSentenceWords;
            var lengths = analyzer.Sentences.Select(s => analyzer.WordsIn(s).Count).ToList();
            var html = new Html();
            html.Section("overview", "Overview")
                .Row("Words", analyzer.Words.Count)
                .Row("Sentences", analyzer.Sentences.Count)
                .Row("Paragraphs", analyzer.Paragraphs.Count)
                .Row("Average sentence length", lengths.Count == 0 ? "0" : lengths.Average().ToString("0.0"))
                .End();
            html.Section("sentences", "Sentence length")
                .Row($"Sentences over {longLimit} words", lengths.Count(l => l > longLimit))
                .Row("Longest sentence (words)", lengths.Count == 0 ? 0 : lengths.Max())
                .End();
            html.Section("repeats", "Repeated words");
            foreach (var pair in analyzer.Frequencies(w => w.ToLowerInvariant(), true).Where(p => p.Value > 1 && !ignores.Contains(p.Key)).Take(10))
                html.Row(pair.Key, pair.Value);
            html.End();
            html.Section("grammar", "Grammar")
                .Row("Doubled words", tags.Count(t => t.HelpId == "doubledword"))
                .Row("Double spaces", tags.Count(t => t.HelpId == "doublespace"))
                .End();
            return new SummaryAnalysisResponse { Text = html.Body(), TOC = html.Toc() };
        }

        public static CritiqueAnalysisResponse Critique(CritiqueAnalysisRequest request)
        {
            var analyzer = new TextAnalyzer(request.Text);
            var html = new Html();
            html.Section("replace", "Sentences to replace");
            foreach (var s in analyzer.Sentences.OrderByDescending(s => analyzer.WordsIn(s).Count).ThenBy(s => s.Start).Take(5))
                html.Row(s.Text, analyzer.WordsIn(s).Count + " words");
            html.End();
            return new CritiqueAnalysisResponse { Html = html.Body(), TOC = html.Toc() };
        }

        public static InspirationAnalysisResponse Inspiration(InspirationAnalysisRequest request)
        {
            var analyzer = new TextAnalyzer(request.Text);
            var html = new Html();
            html.Section("themes", "Themes to develop" + (string.IsNullOrEmpty(request.Mode) ? "" : " (" + request.Mode + ")"));
            foreach (var pair in analyzer.Frequencies(w => w.ToLowerInvariant(), true).Where(p => p.Key.Length > 3).Take(5))
                html.Row($"Say more about \"{pair.Key}\"", $"used {pair.Value} times");
            html.End();
            return new InspirationAnalysisResponse { Html = html.Body(), TOC = html.Toc() };
        }

        private class Html
        {
            private readonly StringBuilder _body = new StringBuilder("<html><body>");
            private readonly StringBuilder _toc = new StringBuilder("<ul>");

            public Html Section(string id, string title)
            {
                _body.Append($"<h2 id=\"{id}\">{WebUtility.HtmlEncode(title)}</h2><table>");
                _toc.Append($"<li><a href=\"#{id}\">{WebUtility.HtmlEncode(title)}</a></li>");
                return this;
            }

            public Html Row(string label, object value)
            {
                _body.Append($"<tr><td>{WebUtility.HtmlEncode(label)}</td><td>{WebUtility.HtmlEncode(value.ToString())}</td></tr>");
                return this;
            }

            public Html End()
            {
                _body.Append("</table>");
                return this;
            }

            public string Body() => _body + "</body></html>";
            public string Toc() => _toc + "</ul>";
        }
    }
}
