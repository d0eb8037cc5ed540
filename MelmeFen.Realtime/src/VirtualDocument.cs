/*
 * Keeps the set of document blocks being checked and the lists that group them. InsertParagraph
 * subscribes to each block's Disposed event, so a block disposed elsewhere drops out and raises
 * BlockRemoved. CleanBlocks prunes blocks that are dead, duplicated or whose endpoints can't be
 * read, disposing them. Block changes happen under a lock on the block list, and insertion, Clear
 * and any pruning raise BlocksChanged. UpdateLists reconciles the tracked lists with a fresh set,
 * reusing a list that shares a block with a new one; subclasses control insertion order and what
 * counts as dead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MelmeFen.Utils;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// Represents an object that will manage sampling within IDocumentBlocks.
    /// </summary>
    public abstract class VirtualDocument : IDisposable
    {
        /// <summary>
        /// Raised when a block is removed from this virtual document.
        /// </summary>
        public event EventHandler<IDocumentBlock> BlockRemoved;

        /// <summary>
        /// Raised when the collection of blocks changes.
        /// </summary>
        public event EventHandler BlocksChanged;

        /// <summary>
        /// Also serves as the lock object for every block change.
        /// </summary>
        private readonly List<IDocumentBlock> _blocks = new List<IDocumentBlock>();

        /// <summary>
        /// Not guarded by the block lock in UpdateLists or OnListDisposed.
        /// </summary>
        private readonly List<IDocumentList> _lists = new List<IDocumentList>();

        protected VirtualDocument(bool canGetEndpoints)
        {
            CanGetEndpoints = canGetEndpoints;
        }

        /// <summary>
        /// Gets the number of blocks in this virtual document.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_blocks)
                {
                    return _blocks.Count;
                }
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1059:MembersShouldNotExposeCertainConcreteTypes",
            Justification = "Subclasses need more concrete list")]
        protected List<IDocumentBlock> Blocks => _blocks;

        /// <summary>
        /// When false, CleanBlocks relies only on IsBlockDead, which then also treats empty blocks
        /// as dead.
        /// </summary>
        protected bool CanGetEndpoints { get; }

        /// <summary>
        /// Removes all of the items in the collection.
        /// </summary>
        public void Clear()
        {
            lock (_blocks)
            {
                foreach (var block in _blocks)
                {
                    // Detaching first keeps Dispose from firing OnBlockDisposed, which would
                    // modify _blocks during this foreach; BlockRemoved is not raised here.
                    block.Disposed -= OnBlockDisposed;
                    block.Dispose();
                }

                _blocks.Clear();
                _lists.Clear();

                RaiseBlocksChanged();
            }
        }

        /// <summary>
        /// Inserts a new paragraph at the end of this virtual document.
        /// </summary>
        /// <param name="block">The block to be inserted.</param>
        public void InsertParagraph(IDocumentBlock block)
        {
            lock (_blocks)
            {
                block.Disposed += OnBlockDisposed;

                // Runs under the lock, so an override sees a stable list.
                InsertParagraphCore(block);

                RaiseBlocksChanged();
            }
        }

        /// <summary>
        /// Provides subclasses of <see cref="VirtualDocument"/> with a way to insert blocks into the list in appropriate order.
        /// </summary>
        /// <param name="block"></param>
        protected virtual void InsertParagraphCore(IDocumentBlock block)
        {
            _blocks.Add(block);
        }

        /// <summary>
        /// Cleans up all dead blocks in this virtual document.
        /// </summary>
        /// <returns>If any blocks are removed from the virtual document.</returns>
        /// <remarks>
        /// When a block is determined to be empty (no length), the block will be reset.
        /// </remarks>
        public bool CleanBlocks()
        {
            var returnValue = false;

            lock (_blocks)
            {
                if (_blocks.Count == 0)
                {
                    return false;
                }

                // Blocks are walked from the end, so a removal never shifts an unvisited block,
                // and among blocks with identical endpoints the last one in the list is kept.
                // Example: A and B both span 0-10 with B after A; B registers "0-10", then A
                // matches and is removed.
                var activeBlockEndpoints = new HashSet<string>();

                // Purge non-active blocks
                for (var i = _blocks.Count - 1; i >= 0; i--)
                {
                    var block = _blocks[i];

                    try
                    {
                        if (CanGetEndpoints)
                        {
                            block.GetEndpoints(out var start, out var end);

                            var endpointKey = start + "-" + end;

                            if (activeBlockEndpoints.Contains(endpointKey))
                            {
                                RemoveBlock(block);
                                returnValue = true;
                            }
                            else
                            {
                                // A start of -1 or a range spanning exactly one position is
                                // treated as empty.
                                if (start == -1 || end == start + 1 || IsBlockDead(block))
                                {
                                    RemoveBlock(block);
                                    returnValue = true;
                                }
                            }
                            
                            // The key is recorded even for a removed block, so earlier blocks with
                            // the same range are removed too.
                            activeBlockEndpoints.Add(endpointKey);
                        }
                        else
                        {
                            if (IsBlockDead(block))
                            {
                                RemoveBlock(block);
                                returnValue = true;
                            }
                        }
                    }
                    catch
                    {
                        // Something has really broken; Microsoft documents say to catch exceptions if the document is closing while attempting to obtain endpoints
                        // https://docs.microsoft.com/en-us/previous-versions/visualstudio/visual-studio-2008/aa347476(v=vs.90)?redirectedfrom=MSDN#gettingtherangeofeachelementinawordprocessingdocument
                        RemoveBlock(block);
                        returnValue = true;
                    }
                }

                if (returnValue)
                {
                    // Raised once per call, only when something was removed.
                    RaiseBlocksChanged();
                }
            }

            return returnValue;
        }

        private static readonly ListEqualityComparer _listComparer = new ListEqualityComparer();

        /// <summary>
        /// Lists are matched by block sequence: new lists with no equal current one are additions,
        /// and current lists with no equal new one are removals.
        /// </summary>
        public void UpdateLists(IEnumerable<IDocumentList> newLists)
        {
            var currentLists = _lists.ToArray();

            var listsToAdd = newLists.Except(currentLists, _listComparer).ToList();
            var listsToRemove = currentLists.Except(newLists, _listComparer).ToList();

            var matchingLists = new List<Tuple<IDocumentList, IDocumentList>>();

            // A copy is iterated because listsToAdd is edited inside the loop.
            var listsToAddArray = listsToAdd.ToArray();

            for (var i = 0; i < listsToAddArray.Length; ++i)
            {
                var newList = listsToAddArray[i];

                // A removal that shares any block with an addition is treated as the same list
                // changing, so the existing object takes the new blocks instead of being disposed;
                // each removal pairs at most once because it leaves listsToRemove when matched.
                var updating = listsToRemove.Find(x => x.Blocks.Intersect(newList.Blocks).Any());

                if (updating != null)
                {
                    listsToAdd.Remove(newList);
                    listsToRemove.Remove(updating);

                    matchingLists.Add(Tuple.Create(updating, newList));
                }
            }

            // Detaching before Dispose keeps OnListDisposed from running for a list already
            // removed here.
            foreach (var list in listsToRemove)
            {
                _lists.Remove(list);
                list.Disposed -= OnListDisposed;
                list.Dispose();
            }

            foreach (var (existing, replacement) in matchingLists)
            {
                existing.UpdateBlocks(replacement.Blocks);
            }

            foreach (var list in listsToAdd)
            {
                // Only lists with no matching predecessor are set on their blocks; matched lists
                // are passed to UpdateBlocks instead.
                foreach (var block in list.Blocks.OfType<IDocumentBlock>())
                {
                    block.SetList(list);
                }

                list.Disposed += OnListDisposed;
                _lists.Add(list);
            }
        }

        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Disposed blocks are always dead; empty ones only when endpoints are unavailable, since
        /// with endpoints CleanBlocks judges emptiness from the range.
        /// </summary>
        protected virtual bool IsBlockDead(IDocumentBlock block)
        {
            if (block.IsDisposed)
            {
                return true;
            }

            if (!CanGetEndpoints && block.IsEmpty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a block disposed outside this class: unsubscribes, raises BlockRemoved and drops
        /// the block, but does not raise BlocksChanged.
        /// </summary>
        private void OnBlockDisposed(Object sender, EventArgs e)
        {
            lock (_blocks)
            {
                var block = (IDocumentBlock)sender;
                block.Disposed -= OnBlockDisposed;
                BlockRemoved?.Invoke(this, block);
                _blocks.Remove(block);
            }
        }

        private void OnListDisposed(Object sender, EventArgs e)
        {
            _lists.Remove((IDocumentList)sender);
        }

        /// <summary>
        /// BlockRemoved is raised before disposal, and the handler is detached first so Dispose
        /// doesn't re-enter OnBlockDisposed; callers hold the block lock.
        /// </summary>
        private void RemoveBlock(IDocumentBlock block)
        {
            BlockRemoved?.Invoke(this, block);
            block.Disposed -= OnBlockDisposed;
            block.Dispose();
            _blocks.Remove(block);
        }

        private void RaiseBlocksChanged()
        {
            BlocksChanged?.Invoke(this, EventArgs.Empty);
        }

        private class ListEqualityComparer : EqualityComparer<IDocumentList>
        {
            public override bool Equals(IDocumentList x, IDocumentList y)
            {
                return x.Blocks.SequenceEqual(y.Blocks);
            }

            /// <summary>
            /// Equal lists have equal first blocks, so hashing only the first block stays
            /// consistent with Equals; an empty list hashes to 0.
            /// </summary>
            public override int GetHashCode(IDocumentList obj)
            {
                return obj.Blocks.Count > 0 ? obj.Blocks[0].GetHashCode() : 0;
            }
        }
    }
}
