/*
 * Caches tag-check tasks per text and per TagType, so a lookup can return a pending or finished
 * check for the same paragraph. Each entry wraps its task in a CachedTag that marks itself
 * fulfilled once the task succeeds with a result. Every access to the nested dictionaries goes
 * through a lock on the outer one. The removal helpers edit the Tags lists inside finished results
 * in place, so anyone holding those results sees the change.
 */
using MelmeFen.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelmeFen.Realtime
{
    internal class TagsCache
    {
        private readonly Dictionary<string, Dictionary<TagType, CachedTag>> _cache = new Dictionary<string, Dictionary<TagType, CachedTag>>();

        /// <summary>
        /// Returns the stored task, possibly still running, or null when either key is missing.
        /// </summary>
        public Task<TagResult> Get(string text, TagType tagType)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(text, out var hashedTags))
                {
                    if (hashedTags.TryGetValue(tagType, out var tags))
                    {
                        return tags.Tags;
                    }
                }

                return null;
            }
        }

        public void Set(string key, TagType tagType, Task<TagResult> value)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue(key, out var hashedTags))
                {
                    hashedTags = new Dictionary<TagType, CachedTag>();
                    _cache[key] = hashedTags;
                }
                // Replaces any earlier task for the same key and type.
                _cache[key][tagType] = new CachedTag(value);
            }
        }

        public bool Has(string text, TagType tagType)
        {
            return Get(text, tagType) != null;
        }

        public void Remove(string key)
        {
            lock (_cache)
            {
                _cache.Remove(key);
            }
        }

        public void Remove(string key, TagType tagType)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out var hashedTags) && hashedTags.ContainsKey(tagType))
                {
                    hashedTags.Remove(tagType);
                }
            }
        }

        public void Clear()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        public void RemovePending()
        {
            // Keys are collected under the lock and removed afterwards, since the dictionaries
            // can't be changed while enumerated; each Remove takes the lock again.
            var promisesToRemove = new List<Tuple<string, TagType>>();

            lock (_cache)
            {
                foreach (var paraEntry in _cache)
                {
                    foreach (var tagEntry in paraEntry.Value)
                    {
                        // Running, faulted, cancelled and null-result tasks all count as not
                        // fulfilled.
                        if (!tagEntry.Value.IsFulfilled)
                        {
                            promisesToRemove.Add(new Tuple<string, TagType>(paraEntry.Key, tagEntry.Key));
                        }
                    }
                }
            }

            foreach (var promise in promisesToRemove)
            {
                Remove(promise.Item1, promise.Item2);
            }
        }

        public void RemoveWordFromCache(string highlightWord, string highlightCategory, string highlightSubcategory)
        {
            lock (_cache)
            {
                foreach (var paraEntry in _cache)
                {
                    foreach (var tagEntry in paraEntry.Value)
                    {
                        var entry = tagEntry.Value;
                        if (entry.IsFulfilled)
                        {
                            // Reading Result doesn't block here because IsFulfilled implies the
                            // task completed.
                            var allTags = entry.Tags.Result.Tags;
                            // Walking backward keeps RemoveAt from shifting tags not yet visited.
                            for (var i = allTags.Count - 1; i >= 0; --i)
                            {
                                var t = allTags[i];
                                if (t.Category == highlightCategory && t.Subcategory == highlightSubcategory)
                                {
                                    // The word is cut from the cache key using StartPos and an
                                    // inclusive EndPos in text elements, e.g. StartPos 4 and
                                    // EndPos 7 take four elements.
                                    var word = paraEntry.Key.SubstringByTextElements(t.StartPos, t.EndPos - t.StartPos + 1);
                                    // Case is ignored by lowercasing both sides.
                                    if (word.ToLower() == highlightWord.ToLower())
                                    {
                                        allTags.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void RemoveSimilarFromCache(IExtendedDocTag tag)
        {
            RemoveWordFromCache(tag.Text, tag.Category, tag.Subcategory);
        }

        public void RemoveFromCache(IExtendedDocTag tag)
        {
            lock (_cache)
            {
                foreach (var paraEntry in _cache)
                {
                    foreach (var tagEntry in paraEntry.Value)
                    {
                        var entry = tagEntry.Value;
                        if (entry.IsFulfilled)
                        {
                            var allTags = entry.Tags.Result.Tags;
                            // Removes the given instance, then every tag sharing its HashId when
                            // that is non-empty.
                            allTags.Remove(tag);
                            if (!string.IsNullOrEmpty(tag.HashId))
                            {
                                allTags.RemoveAll(x => x.HashId == tag.HashId);
                            }
                        }
                    }
                }
            }
        }
    }

    internal class CachedTag
    {
        public DateTime TimeStamp { get; set; }

        public bool IsFulfilled { get; set; }

        public Task<TagResult> Tags { get; set; }

        /// <summary>
        /// IsFulfilled is set by a continuation, so it turns true only once that continuation runs,
        /// which can trail the task's own completion.
        /// </summary>
        public CachedTag(Task<TagResult> promise)
        {
            TimeStamp = DateTime.UtcNow;
            IsFulfilled = false;
            promise.ContinueWith(tags =>
            {
                IsFulfilled = tags.Status == TaskStatus.RanToCompletion && tags.Result != null;
            });
            Tags = promise;
        }
    }
}
