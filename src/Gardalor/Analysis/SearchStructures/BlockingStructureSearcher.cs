/*
 * Runs a similarity search under the shared LockState lock. IsReady is set beforehand so the
 * builder thread pauses its insertions and the search does not run while the structure is being
 * changed.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures
{
    public class BlockingStructureSearcher<T>
    {
        private readonly ISearchEngine<T> _internalSearcher;
        private readonly LockState _blocker;

        public BlockingStructureSearcher(LockState blocker, ISearchEngine<T> searcher)
        {
            _blocker = blocker;
            _internalSearcher = searcher;
        }

        public List<int> FindSimilarObjectsIndexes(T element)
        {
            _blocker.IsReady = true;
            lock (_blocker.SyncRoot)
            {
                var res = _internalSearcher.FindSimilarObjectsIndexes(element);
                // IsReady is cleared only after the search has returned.
                _blocker.IsReady = false;
                return res;
            }
        }
    }
}
