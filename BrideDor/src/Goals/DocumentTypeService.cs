/*
 * Loads document types and their goals from the document-type API, each held in its own Cached
 * wrapper that is paired with a file name. Callers get the whole document-type list, or the goals
 * of one document type filtered out of the shared goal list. Each cache's Refreshed event is
 * raised again as this service's own event, so listeners never touch the caches.
 */
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using BrideDor.PwaService;
using BrideDor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace BrideDor.Goals
{
	public class DocumentTypeService
	{
		/// <summary>
		/// Lists with the same elements in the same order are equal, and the hash is the count, so
		/// equal lists always hash alike.
		/// </summary>
		private class ListComparer<T> : EqualityComparer<IReadOnlyList<T>>
		{
			public override bool Equals(IReadOnlyList<T> x, IReadOnlyList<T> y)
			{
				return x.SequenceEqual(y);
			}

			public override int GetHashCode(IReadOnlyList<T> obj)
			{
				return obj.Count;
			}
		}

		private readonly IDocumentTypeApi _api;
		private readonly Cached<List<DocumentTypeModel>> _documentTypes;
		private readonly Cached<List<DocumentTypeGoalModel>> _goals;

		/// <summary>
		/// Created on first use of the type; the constructor builds the API client through
		/// PwaApiFactory at that point.
		/// </summary>
		public static DocumentTypeService Default { get; } = new DocumentTypeService();

		public DocumentTypeService()
		{
			_api = PwaApiFactory.DocumentTypeApi();

			// Passes the method rather than a task, so the cache decides when the API call runs.
			_documentTypes = new Cached<List<DocumentTypeModel>>(GetDocumentTypesImpl,
				"DocumentTypes.json");
			_documentTypes.Refreshed += DocumentTypes_Refreshed;

			_goals = new Cached<List<DocumentTypeGoalModel>>(GetGoalsImpl, "Goals.json");
			_goals.Refreshed += Goals_Refreshed;
		}

		public Task<List<DocumentTypeModel>> GetDocumentTypesAsync()
		{
			return _documentTypes.GetValueAsync();
		}

		public async Task<List<DocumentTypeGoalModel>> GetGoalsAsync(long documentTypeId)
		{
			// ConfigureAwait(false) lets the filtering continue without returning to the caller's
			// context.
			var allGoals = await _goals.GetValueAsync().ConfigureAwait(false);
			var goalsForDocument =
				allGoals
				.Where(g => (g.DocumentTypeId == documentTypeId) && (g.IsSummaryOnly != true))
				.ToList();
			return goalsForDocument;
		}

		private Task<List<DocumentTypeModel>> GetDocumentTypesImpl()
		{
			return _api.GetDocumentTypeModelAsync();
		}

		private Task<List<DocumentTypeGoalModel>> GetGoalsImpl()
		{
			return _api.GetDocumentTypeGoalModelAsync();
		}

		public event EventHandler DocumentTypesRefreshed;
		/// <summary>
		/// Re-raised with this service as the sender, so subscribers see the service and never the
		/// inner cache.
		/// </summary>
		private void DocumentTypes_Refreshed(object sender, EventArgs e)
		{
			DocumentTypesRefreshed?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler GoalsRefreshed;
		private void Goals_Refreshed(object sender, EventArgs e)
		{
			GoalsRefreshed?.Invoke(this, EventArgs.Empty);
		}
	}
}
