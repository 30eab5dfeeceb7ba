/*
 * Answers a query through the Sash's FindIndexes, passing the query, ThresholdJoin as the distance
 * and the fixed arguments 0 and 1, and returns the resulting indexes.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashSearcher<T> : ISearchEngine<T>
    {
        private readonly Sash<T> _dataSash;

        public SashSearcher(Sash<T> dataSash)
        {
            _dataSash = dataSash;
        }

        public List<int> FindSimilarObjectsIndexes(T query)
        {
            double similarValue = _dataSash.ThresholdJoin;
            return _dataSash.FindIndexes(query, similarValue, 0, 1);
        }
    }
}
