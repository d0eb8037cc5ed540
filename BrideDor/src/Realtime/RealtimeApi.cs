/*
 * Sends paragraphs to a text-analysis service and turns its replies into tags and stats, while
 * tracking connection health and sending user actions and ignore choices back to the server.
 * CheckAsync first swaps in a fresh service whenever the licence settings change. It then
 * registers the request in a shared list, which a timer polls to flag slow requests. Connection
 * status is guarded by that list's lock, and OnConnectionStatusChanged is raised only after the
 * lock is released. The RELEASE define keeps calls to the Conditional("RELEASE") method compiled
 * in within this file.
 */
#define RELEASE

using GalaSoft.MvvmLight.Ioc;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using BrideDor.Help;
using BrideDor.PwaService;
using PWAOfficeEditor;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Realtime.Scores;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ApiTextStat = MelmeFen.Realtime.Scores.ApiTextStat;
using ApiTextStats = MelmeFen.Realtime.Scores.ApiTextStats;
using ApiTextFormatting = MelmeFen.Realtime.ApiClasses.ApiTextFormatting;
using TextFormatting = TelroRia.SDK.Model.TextFormatting;

// ReSharper disable AsyncVoidLambda

namespace BrideDor.Realtime
{
    /// <summary>
    /// Our interface to the API
    /// </summary>
    // ReSharper disable once InconsistentNaming
    class RealtimeApi : IRealtimeApi, IDisposable
    {
        /// <summary>
        /// Stays null until the first CheckAsync, where UpdateLicenceIfNeeded creates it, and is
        /// replaced whenever the licence settings change.
        /// </summary>
        BrideDor.PwaService.ITextService _instance;
        /// <summary>
        /// Licence code, session name and session id from the last time the service was created,
        /// kept to spot a change.
        /// </summary>
        Tuple<string, string, long?> _licence;
        /// <summary>
        /// Calls CheckSlowConnections on a repeating timer job until Dispose stops it.
        /// </summary>
        readonly TimerJob _slowConnectionChecker;
        private bool _disposed;
        /// <summary>
        /// Holds the requests still in flight; its lock also guards every read and write of
        /// _connectionStatus.
        /// </summary>
        private readonly List<ConnectionRequest> _liveConnections = new List<ConnectionRequest>();
        private readonly CancellationTokenSource _cancel;
        private readonly string _appName;
        /// <summary>
        /// Passed unchanged to each ExtendedDocTag built in CheckAsync.
        /// </summary>
        private readonly bool _adjustTagPositions;
        ConnectionStatus _connectionStatus;
        /// <summary>
        /// Hash ids of tags ignored through IgnoreTagAsync; CheckAsync drops any returned tag whose
        /// hash id is in this set.
        /// </summary>
        readonly HashSet<string> _ignoredTags = new HashSet<string>();

        public RealtimeApi(string appName = null, bool adjustTagPositions = false)
        {
            _cancel = new CancellationTokenSource();
            // Built with 1000 and the cancel token as arguments, with CheckSlowConnections as the
            // callback.
            _slowConnectionChecker = new TimerJob("Slow Connection", "", 1000, _cancel.Token, CheckSlowConnections);
            _appName = appName;
            _adjustTagPositions = adjustTagPositions;
        }

        /// <summary>
        /// Only moves the status from Ok to Slow, so the Slow event fires once and does not repeat
        /// until a successful request resets the status to Ok.
        /// </summary>
        void CheckSlowConnections(CancellationToken obj)
        {
            var slow = false;

            lock (_liveConnections)
            {
                // Reads the list and the status and sets the status under one lock, so a request
                // finishing at the same moment cannot interleave with this check.
                slow = _liveConnections.Any(x => x.IsSlow()) && _connectionStatus == ConnectionStatus.Ok;
                if (slow)
                    _connectionStatus = ConnectionStatus.Slow;
            }

            if (slow)
            {
                // Raised outside the lock, so handlers run without holding it.
                OnConnectionStatusChanged?.Invoke(this, ConnectionStatus.Slow);
            }
        }

        /// <summary>
        /// Checks the paragraph and returns a check result object containing the various tags found etc
        /// </summary>
        /// <param name="paragraph"></param>
        /// <returns></returns>
        ///<param name="heavyGrammar"></param>
        ///<param name="formatting"></param>
        ///<param name="style"></param>
        ///<param name="documentType"></param>
        ///<param name="language"></param>
        public async Task<CheckResult> CheckAsync(string paragraph, bool heavyGrammar, ApiTextFormatting[] formatting, ApiStyleEnum style, long? documentType, ApiLanguageEnum language)
        {
            // Must run before _instance is used; on the first call it is what creates the service.
            UpdateLicenceIfNeeded();
            
            // Heavy grammar sends only the single "grammarheavy" report instead of the configured
            // light reports.
            List<string> reports = !heavyGrammar ? PwaConfig.RealtimeLightReports : new List<string>() { "grammarheavy" };

            // Each formatting entry is converted through ToFormatting, and the style and language
            // enums are cast across by their numeric value.
            var analysisRequest = new TextAnalysisRequest(
                paragraph,
                formatting.Select(x => ToFormatting(x)).ToList(),
                false,
                reports,
                (TextAnalysisRequest.StyleEnum)style,
                documentType,
                (TextAnalysisRequest.LanguageEnum) language,
                null);
            
            // Registered before the await so the timer can see this request as pending while the
            // call runs.
            var connection = new ConnectionRequest();
            
            lock (_liveConnections)
            {
                _liveConnections.Add(connection);
            }

            TextAnalysisResponse analysisResult;

            try
            {
                analysisResult = await _instance.AnalyzeAsync(analysisRequest);

                bool changed;
                // Any success resets the status to Ok; the event fires only if the status had been
                // something else, for example Slow to Ok.
                lock (_liveConnections)
                {
                    _liveConnections.Remove(connection);
                    changed = _connectionStatus != ConnectionStatus.Ok;
                    _connectionStatus = ConnectionStatus.Ok;
                }

                if (changed)
                {
                    OnConnectionStatusChanged?.Invoke(this, ConnectionStatus.Ok);
                }
            }
            catch (Exception ex) // Failed to complete request
            {
                ConnectionStatus status;
                // A 401 from the API means InvalidCredentials; any other failure counts as
                // ConnectionUnstable.
                if(ex is ApiException apiException && apiException.ErrorCode == (int)HttpStatusCode.Unauthorized)
                {
                    status = ConnectionStatus.InvalidCredentials;
                }
                else
                {
                    status = ConnectionStatus.ConnectionUnstable;
                }

                lock (_liveConnections)
                {
                    _liveConnections.Remove(connection);
                    _connectionStatus = status;
                }
                    
                // Raised on every failure, even when the status already held this value; callers
                // then receive null in place of a result.
                OnConnectionStatusChanged?.Invoke(this, status);
                return null;
            }

            var result = new CheckResult();

            // Drops ignored hashes, builds tags with any missing positions treated as 0, then
            // removes invalid consistency tags.
            result.Tags = analysisResult.Tags
                .Where(x => !_ignoredTags.Contains(x.HashId))
                .Select(x => new ExtendedDocTag(GetErroneusWord(paragraph, x.StartPos ?? 0, x.EndPos ?? 0), x.StartPos ?? 0, x.EndPos ?? 0, x.Report, x.Urls, x.Category,
                    x.Subcategory, x.Hint, x.Suggestions, x.HelpId, x.Id, x.Invisible ?? false, x.Color,
                    x.HelpArticleId, x.RealtimeCategory, x.RealtimeColor, x.RephraseContext, x.RephraseModel,
                    x.AllowsOverlaps ?? false, x.HashId, x.PremiumState, x.Example, _adjustTagPositions, paragraph))
                .Where(x => !IsInvalidConsisntencyTag(x))
                .ToArray();

            result.Stats = BuildStats(analysisResult);

            return result;
        }

        /// <summary>
        /// Copies the fields one by one; the formatting type is cast by numeric value, so both
        /// enums must keep matching values.
        /// </summary>
        public static TextFormatting ToFormatting(ApiTextFormatting apiTextFormatting)
        {
            return new TextFormatting()
            {
                Start = apiTextFormatting.Start,
                End = apiTextFormatting.End,
                FormattingType = (TextFormatting.FormattingTypeEnum)apiTextFormatting.FormattingType,
                ListIndex = apiTextFormatting.ListIndex,
                ItemIndex = apiTextFormatting.ItemIndex,
                HeadingStyle = apiTextFormatting.HeadingStyle,
                ItemLabel = apiTextFormatting.ItemLabel,
                RowIndex = apiTextFormatting.RowIndex,
                ColIndex = apiTextFormatting.ColIndex,
                PageNumberEnd = apiTextFormatting.PageNumberEnd
            };
        }

        public event EventHandler<ConnectionStatus> OnConnectionStatusChanged;

        /// <summary>
        /// Updates the text service whenever a licence changes
        /// </summary>
        void UpdateLicenceIfNeeded()
        {
            // Reads the current licence code, session name and session id from the shared
            // settings.
            var s = PwaSettings.Instance;

            // Create new Api
            if (_instance == null)
            {
                _instance = CreateTextService();
                _licence = Tuple.Create(s.LicenceCode, s.SessionName, s.SessionId);
            }
            // Do a check to see if it's changed
            else
            {
                var newLicence = Tuple.Create(s.LicenceCode, s.SessionName, s.SessionId);

                // Strings and nullable longs compare by value here, so any change in any of the
                // three creates a new service.
                if (newLicence.Item1 != _licence.Item1 ||
                    newLicence.Item2 != _licence.Item2 ||
                    newLicence.Item3 != _licence.Item3
                    )
                {
                    _instance = CreateTextService();
                    _licence = Tuple.Create(s.LicenceCode, s.SessionName, s.SessionId);
                }
            }
        }

        /// <summary>
        /// Converts the response stats; a null Stats gives an empty document list and no
        /// per-paragraph data.
        /// </summary>
        private ApiTextStats BuildStats(TextAnalysisResponse responseResult)
        {
            return GetApiTextStats(responseResult.Stats);
        }

        private ApiTextStats GetApiTextStats(ExternalTextStats responseResultStats)
        {
            var forDocument = new List<ApiTextStat>();
            List<List<ApiTextStat>> byParagraph = null;

            PopulateFromList(responseResultStats?.ForDocument, forDocument);

            // byParagraph stays null when the response has no per-paragraph stats; otherwise each
            // paragraph entry goes through the list overload.
            if (responseResultStats?.ByParagraph != null)
            {
                byParagraph = responseResultStats.ByParagraph.Select(x => GetApiTextStats(x)).ToList();
            }

            return new ApiTextStats(forDocument, byParagraph);
        }

        public List<ApiTextStat> GetApiTextStats(List<ExternalTextStat> stats)
        {
            var result = new List<ApiTextStat>();
            PopulateFromList(stats, result);

            return result;
        }

        private void PopulateFromList(List<ExternalTextStat> forDocument, List<ApiTextStat> stats)
        {
            if (forDocument != null)
            {
                foreach (var x in forDocument)
                {
                    // Null values become 0.0, and a null Values or RealtimeTagsCategories is
                    // passed on as null.
                    stats.Add(new ApiTextStat(x.StatTypeString, x.Values?.Select(v => v ?? 0.0),x.RealtimeTagsCategories?.ToArray()));
                }
            }
        }

        /// <summary>
        /// Treats end as inclusive: start 4 and end 7 give a length of 1 + (7 - 4) = 4 characters.
        /// Null text gives "", and positions outside the text make Substring throw.
        /// </summary>
        private static string GetErroneusWord(string text, int start, int end)
        {
            return text?.Substring(start, 1 + (end - start)) ?? "";
        }

        public void CancelPendingRequests()
        {
        }

        /// <summary>
        /// Returns the help model for a particular tag help id
        /// </summary>
        /// <param name="tagHelpId"></param>
        /// <returns></returns>
        public HelpPageViewModel GetHelpForError(long tagHelpId)
        {
            return HelpService.GetHelpForError(tagHelpId);
        }

        /// <summary>
        /// Same lookup as GetHelpForError, but the result is handed to the callback instead of
        /// being returned.
        /// </summary>
        public void GetHelpForErrorQueued(long helpId, Action<HelpPageViewModel> callback)
        {
            HelpService.GetHelpForErrorQueued(helpId, callback);
        }

        public async Task AddIgnorePatternAsync(string report, string category, string subCat, string term, string tagHelpId)
        {
            var settingsApi = PwaApiFactory.SettingsApi();
            // Builds a pattern from the report, category, subcategory, term and help id, with null
            // in the first and last slots.
            var pattern = new IgnorePattern(null, report, category, subCat, term, tagHelpId, null);
            await settingsApi.AddIgnorePatternsAsync(pattern);
        }


        public void SendUserAction(
            ApiActionTypeEnum editActionType,
            string category, string text, string suggestedText, string tagHelpId, string tagReport, int? suggestionIndex, bool? alsoMoveNext, ApiActionSourceEnum? actionSource, long? documentTypeId, bool? premiumSuggestion, bool? hiddenSuggestion)
        {
            // Because SendUserActionImpl is Conditional("RELEASE"), this call is kept only while
            // RELEASE is defined in this file.
            SendUserActionImpl(editActionType,
                category, text, suggestedText, tagHelpId, tagReport, suggestionIndex, alsoMoveNext, actionSource, documentTypeId, premiumSuggestion, hiddenSuggestion);
        }

        public void Dispose()
        {
            // Stops the slow-connection timer job.
            _slowConnectionChecker.Dispose();
            _disposed = true;
        }

        PwaService.ITextService CreateTextService()
        {
            // Asks the IoC container for a new instance that is not cached, so a licence change
            // does not get the old service back.
            return SimpleIoc.Default.GetInstanceWithoutCaching<PwaService.ITextService>();
        }

        /// <summary>
        /// Builds an edit-action request, sends it in the background and records a metrics event.
        /// The premium and hidden flags go only to metrics, not to the request.
        /// </summary>
        [Conditional("RELEASE")]
        void SendUserActionImpl(ApiActionTypeEnum editActionType, string category, string text, string suggestedText, string tagHelpId, string tagReport, int? suggestionIndex, bool? alsoMoveNext, ApiActionSourceEnum? actionSource, long? documentTypeId, bool? premiumSuggestion, bool? hiddenSuggestion)
        {
            EditActionRequest.ActionTypeEnum? apiActionType = null;
            EditActionRequest.ProductEnum? product = null;
            bool? replaceAll = null;
            EditActionRequest.ActionSourceEnum? addin = null;
            int? documentId = null;
            long? staticDocumentId = null;
            // Created with every optional field empty; the needed fields are then set one at a
            // time below.
            var editActionRequest = new EditActionRequest(apiActionType, null, null, null, null, null, product, replaceAll, addin, documentId, staticDocumentId, null);
            editActionRequest.ActionType = (EditActionRequest.ActionTypeEnum)editActionType;
            editActionRequest.Category = category;
            editActionRequest.HighlightedText = text;
            editActionRequest.SuggestedText = suggestedText;
            editActionRequest.HelpId = tagHelpId;
            editActionRequest.Report = tagReport;
            // The product comes from configuration, not from the caller, cast by numeric value.
            editActionRequest.Product = (EditActionRequest.ProductEnum)PwaConfig.Product;
            editActionRequest.SuggestionIndex = suggestionIndex;
            editActionRequest.AlsoMoveNext = alsoMoveNext;
            editActionRequest.ActionSource = (EditActionRequest.ActionSourceEnum?)actionSource;
            editActionRequest.DocumentTypeId = documentTypeId;

            // Fire-and-forget: the caller does not wait for the send, and a failure is only
            // logged.
            Task.Run(async () =>
            {
                try
                {
                    var api = PwaApiFactory.EditActionApi();
                    await api.SubmitEditActionAsync(editActionRequest);
                }
                catch (Exception ex)
                {
                    PwaLogger.LogError("Failed to send user action", ex);
                }
            });


            // A Learn action is tracked as a "Learn more" button click that carries only the
            // report and the rule.
            if (editActionType == ApiActionTypeEnum.Learn)
            {

                AppInsights.TrackEvent(ProductMetricsType.ClickedButton, "Error - Learn more", 
                    ConvertActionSourceToLocation(actionSource),
                    null, new Dictionary<string, string>
                {
                    {"report", tagReport },
                    {"rule", tagHelpId }
                });
            }
            else
            {
                // Other actions are tracked under their enum name; entries whose value is null or
                // empty are removed, and booleans are sent as lowercase "true" or "false".
                AppInsights.TrackEvent(ProductMetricsType.SmartViewInteraction, editActionType.ToString(), ConvertActionSourceToLocation(actionSource),
                    null, new Dictionary<string, string>
                {
                    {"report", tagReport },
                    {"rule", tagHelpId },
                    {"category", category },
                    {"alsoMoveNext", alsoMoveNext?.ToString().ToLowerInvariant() },
                    {"actionSource", actionSource?.ToString() },
                    {"suggestionIndex", suggestionIndex?.ToString() },
                    {"documentTypeId", documentTypeId?.ToString() },
                    {"premiumSuggestion", premiumSuggestion?.ToString().ToLowerInvariant() },
                    {"hiddenSuggestion", hiddenSuggestion?.ToString().ToLowerInvariant() }
                }.Where(x => !string.IsNullOrEmpty(x.Value)).ToDictionary(x => x.Key, x => x.Value));
            }
        }

        /// <summary>
        /// Maps where an action came from to a metrics location; null or any other source falls
        /// back to ErrorsPanel.
        /// </summary>
        private static ProductMetricsLocation ConvertActionSourceToLocation(ApiActionSourceEnum? actionSource)
        {
            switch (actionSource)
            {
                case ApiActionSourceEnum.ErrorList: return ProductMetricsLocation.ErrorsPanel;
                case ApiActionSourceEnum.CardStats: return ProductMetricsLocation.ErrorsAssistant;
                case ApiActionSourceEnum.Inline: 
                    return ProductMetricsLocation.InlineErrors;
                default: return ProductMetricsLocation.ErrorsPanel;
            }
        }

        public async Task IgnoreTagAsync(MelmeFen.Realtime.IExtendedDocTag tag)
        {
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));

            // Only numeric hash ids are recorded and sent; any other tag is skipped without error.
            if (long.TryParse(tag.HashId, out long hashId))
            {
                // Added locally before the server call, so later checks filter this tag even if
                // the server call then fails.
                _ignoredTags.Add(tag.HashId);
                var api = PwaApiFactory.SettingsApi();
                await api.AddContextIgnoreHashAsync(new ContextIgnore(hashId));
            }
        }


        /// <summary>
        /// Flags an "allconsistency" tag whose suggestions do not include its own text. With null
        /// suggestions the comparison is null, not -1, so the tag is kept.
        /// </summary>
        private static bool IsInvalidConsisntencyTag(IExtendedDocTag tag)
        {
            // ignore invalid consistency tags, which appear when users have special characters within their text
            return tag.Report == "allconsistency" && tag.Suggestions?.IndexOf(tag.Text) == -1;
        }
    }
}
