using System;
using System.Collections.Generic;
using MelmeFen.Office;
using MelmeFen.ViewModels.Interfaces;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// An editor's document as the realtime checker sees it: its blocks (paragraphs), their changes and ranges.
    /// </summary>
    public interface IEditorWrapper : IDisposable
    {
        /// <summary>Raised when a pass of the checker over the blocks ends; true when it was cut short.</summary>
        event EventHandler<bool> OnAllBlocksChecked;

        event EventHandler<IDocumentBlock> BlockChanged;

        event EventHandler<IDocumentBlock> BlockRemoved;

        event EventHandler<IReadOnlyList<IDocumentBlock>> VisibleBlocksChanged;

        bool TooLongForRealtime();

        /// <summary>The blocks of the document in order, brought up to date with its text.</summary>
        IReadOnlyList<IDocumentBlock> GetBlocks();

        IDocumentBlock GetBlock(IOfficeRange range);

        /// <summary>The range the tags of a block are shown in; null once the block is gone.</summary>
        IDocumentRange GetDocumentRange(IDocumentBlock block);

        void NotifyAllBlocksChecked(bool cancelled);
    }
}
