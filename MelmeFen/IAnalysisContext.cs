using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.UserInteractions;
using PRITENOTextObjectModel;

namespace MelmeFen
{
    /// <summary>
    /// The analysis of one document window, as popups, sparks and smart templates see it.
    /// </summary>
    public interface IAnalysisContext
    {
        IOverlaidWindow Window { get; }

        IUserInteractions Interactions { get; }

        /// <summary>Runs work on the thread that owns the document's text objects.</summary>
        ITaskRunner TextTaskRunner { get; }

        IRealtimeApi RealtimeApi { get; }

        IDocumentSettings DocumentSettings { get; }

        IUser User { get; }

        bool AllowRephraseAndSparks { get; }
    }
}
