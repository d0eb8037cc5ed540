using System;
using MelmeFen.Realtime.ApiClasses;

namespace MelmeFen
{
    /// <summary>
    /// The analysis settings of one document.
    /// </summary>
    public interface IDocumentSettings
    {
        ApiStyleEnum WritingStyle { get; }

        long? DocumentType { get; }

        event EventHandler Changed;
    }
}
