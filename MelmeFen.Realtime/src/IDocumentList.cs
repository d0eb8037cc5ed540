/*
 * A disposable list of document blocks, with a Disposed event and a method that takes a new block
 * list.
 */
using System;
using System.Collections.Generic;

namespace MelmeFen.Realtime
{
    public interface IDocumentList : IDisposable
    {
        event EventHandler Disposed;

        IReadOnlyList<IDocumentBlock> Blocks { get; }

        void UpdateBlocks(IReadOnlyList<IDocumentBlock> blocks);
    }
}
