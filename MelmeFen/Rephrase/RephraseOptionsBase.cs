using System;
using PRITENOTextObjectModel;

namespace MelmeFen.Rephrase
{
    /// <summary>
    /// What a rephrase popup works on: the user's selection and the analysis it belongs to.
    /// Disposing the options releases the selection range.
    /// </summary>
    public abstract class RephraseOptionsBase : IDisposable
    {
        public IRange Selection { get; set; }

        public IAnalysisContext AnalysisContext { get; set; }

        public virtual void Dispose()
        {
            Selection?.Dispose();
            Selection = null;
        }
    }
}
