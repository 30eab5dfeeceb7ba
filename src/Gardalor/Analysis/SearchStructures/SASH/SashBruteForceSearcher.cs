/*
 * Answers a query by passing it, with the Sash's ThresholdJoin as the distance, to
 * FindIndexesThrowAllElements and returning those indexes.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashBruteForceSearcher<T> : ISearchEngine<T>
    {
        private readonly Sash<T> _dataSash;

        public SashBruteForceSearcher(Sash<T> dataSash)
        {
            _dataSash = dataSash;
        }

        public List<int> FindSimilarObjectsIndexes(T query)
        {
            double similarValue = _dataSash.ThresholdJoin;
            return _dataSash.FindIndexesThrowAllElements(similarValue, query);
        }
    }
}
