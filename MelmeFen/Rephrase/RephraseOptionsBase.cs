using System;
using PRITENOTextObjectModel;

namespace MelmeFen.Rephrase
{
    /// <summary>
    /// What a rephrase popup works on: the user's selection and the analysis it belongs to.
    /// Disposing the options releases the selection range on its task runner, after what is already queued there: the
    /// popup's target may be the same range, and an edit of it queued before the popup closed still runs on it.
    /// </summary>
    public abstract class RephraseOptionsBase : IDisposable
    {
        public IRange Selection { get; set; }

        public IAnalysisContext AnalysisContext { get; set; }

        public virtual void Dispose()
        {
            var selection = Selection;
            Selection = null;
            selection?.TaskRunner.BeginInvoke(selection.Dispose);
        }
    }
}
