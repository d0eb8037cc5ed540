/*
 * Carries the currently visible blocks for the VisibleBlocksChanged event; construction throws
 * ArgumentNullException when the list is null.
 */
namespace MelmeFen.Realtime
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event arguments for the <see cref="AbstractBlockChecker.VisibleBlocksChanged"/> event.
    /// </summary>
    public class VisibleBlocksChangedEventArgs
    {
        public VisibleBlocksChangedEventArgs(IReadOnlyList<IDocumentBlock> visibleBlocks)
        {
            this.VisibleBlocks = visibleBlocks ?? throw new ArgumentNullException(nameof(visibleBlocks));
        }

        public IReadOnlyList<IDocumentBlock> VisibleBlocks { get; }
    }
}
