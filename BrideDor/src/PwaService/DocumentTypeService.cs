/*
 * Serves document types and writing goals from two Cached values, each tied to a JSON file name
 * and a loader that calls the document-type API. Every API call goes through CallApi, which
 * refuses to run without a valid session and marks the session invalid when the service answers
 * 401. Refresh events from the two caches are re-raised as this service's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using BrideDor.Goals;
using BrideDor.Utils;

namespace BrideDor.PwaService
{
    using DocumentTypeModel = TelroRia.SDK.Model.DocumentTypeModel;

    public class DocumentTypeService : IDocumentTypeService
    {
        private readonly AuthenticationService _authService;
        private readonly Cached<List<DocumentTypeModel>> _documentTypes;
        private readonly Cached<List<DocumentTypeGoalModel>> _goals;

        public DocumentTypeService()
        {
            _authService = AuthenticationService.Current;
            _documentTypes = new Cached<List<DocumentTypeModel>>(GetDocumentTypesImpl, "DocumentTypes.json");
            _documentTypes.Refreshed += DocumentTypes_Refreshed;
            _goals = new Cached<List<DocumentTypeGoalModel>>(GetGoalsImpl, "Goals.json");
            _goals.Refreshed += Goals_Refreshed;
        }

        public event EventHandler DocumentTypesRefreshed;

        public event EventHandler GoalsRefreshed;

        public Task<List<DocumentTypeModel>> GetDocumentTypesAsync() => _documentTypes.GetValueAsync();

        public async Task<List<DocumentTypeGoal>> GetGoalsAsync(long documentTypeId)
        {
            // Goals for all document types come from one cached list and are filtered here. A goal
            // whose IsSummaryOnly is null is kept; only true excludes it. For id 7, the goals of
            // type 7 with the flag null or false are returned.
            return (await _goals.GetValueAsync().ConfigureAwait(false))
                .Where(g => g.DocumentTypeId == documentTypeId && g.IsSummaryOnly != true)
                .Select(g => DocumentTypeGoal.FromSDKModel(g))
                .ToList();
        }

        private Task<List<DocumentTypeModel>> GetDocumentTypesImpl()
        {
            return CallApi(api => api.GetDocumentTypeModelAsync());
        }

        private Task<List<DocumentTypeGoalModel>> GetGoalsImpl()
        {
            return CallApi(api => api.GetDocumentTypeGoalModelAsync(1));
        }

        private async Task<TResult> CallApi<TResult>(Func<TelroRia.SDK.Api.DocumentTypeApi, Task<TResult>> callMethod)
        {
            // No session, or one already marked invalid, fails at once with a synthetic 401 and no
            // network call, so callers handle both cases the same way.
            if (_authService.Session is { IsInvalid: false } session)
            {
                try
                {
                    var api = PwaApiFactory.DocumentTypeApi();
                    return await callMethod(api);
                }
                catch (ApiException e) when (e.ErrorCode == 401)
                {
                    // Marking the session invalid makes later calls short-circuit above until a
                    // new Session is created.
                    session.IsInvalid = true;
                    throw;
                }
            }
            else
            {
                throw new ApiException { ErrorCode = 401 };
            }
        }

        private void DocumentTypes_Refreshed(object sender, EventArgs e) =>
            DocumentTypesRefreshed?.Invoke(this, EventArgs.Empty);

        private void Goals_Refreshed(object sender, EventArgs e) =>
            GoalsRefreshed?.Invoke(this, EventArgs.Empty);

        private class ListComparer<T> : EqualityComparer<IReadOnlyList<T>>
        {
            public override bool Equals(IReadOnlyList<T> x, IReadOnlyList<T> y) => x.SequenceEqual(y);

            public override int GetHashCode(IReadOnlyList<T> obj) => obj.Count;
        }
    }
}
