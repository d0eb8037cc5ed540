using System;

namespace PRITENOTextObjectModel
{
    /// <summary>
    /// A document of the editor. Disposing it releases the editor object behind it.
    /// </summary>
    public interface IDocument : IDisposable
    {
        object Application { get; }
    }
}
