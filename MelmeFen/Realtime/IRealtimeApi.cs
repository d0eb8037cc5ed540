/*
 * Declares the realtime check service. It checks one paragraph with its formatting, style,
 * document type and language, and fetches help pages directly or through a callback. It also
 * records ignores and sends user-action statistics, lets pending requests be cancelled, and
 * reports connection status changes as events.
 */
using System;
using System.Threading.Tasks;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.ViewModels;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// The realtime check service: paragraph checks, help pages, ignores and user-action statistics.
    /// </summary>
    public interface IRealtimeApi : IDisposable
    {
        event EventHandler<ConnectionStatus> OnConnectionStatusChanged;

        Task<CheckResult> CheckAsync(string paragraph, bool heavyGrammar, ApiTextFormatting[] formatting, ApiStyleEnum style, long? documentType, ApiLanguageEnum language);

        void CancelPendingRequests();

        HelpPageViewModel GetHelpForError(long tagHelpId);

        void GetHelpForErrorQueued(long helpId, Action<HelpPageViewModel> callback);

        Task AddIgnorePatternAsync(string report, string category, string subCat, string term, string tagHelpId);

        /// <summary>
        /// The last two arguments are optional, so callers that omit them pass null.
        /// </summary>
        void SendUserAction(ApiActionTypeEnum editActionType, string category, string text, string suggestedText, string tagHelpId, string tagReport,
            int? suggestionIndex, bool? alsoMoveNext, ApiActionSourceEnum? actionSource, long? documentTypeId,
            bool? premiumSuggestion = null, bool? hiddenSuggestion = null);

        Task IgnoreTagAsync(IExtendedDocTag tag);
    }
}
