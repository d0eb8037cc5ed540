using System;

namespace PRITENOTextObjectModel
{
    /// <summary>
    /// A stretch of the editor's text. Disposing it releases the editor object behind it.
    /// </summary>
    public interface IRange : IDisposable
    {
        ITaskRunner TaskRunner { get; }

        string Text { get; }

        int Start { get; }

        int End { get; }

        /// <summary>
        /// True when the range follows edits of the document by itself.
        /// </summary>
        bool IsLive { get; }

        int MoveEnd(int count);

        /// <summary>
        /// Negative, zero or positive as this range's endpoint lies before, at or after the other range's endpoint.
        /// </summary>
        int CompareEndpoints(RangeEndpoint endpoint, IRange other, RangeEndpoint otherEndpoint);
    }
}
