/*
 * Searches an IndexatingField. A query returns the indexes of up to four nodes whose centers are
 * nearest to it, nearest first, with no similarity cutoff.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class IndexatingFieldSearcher<T> : ISearchEngine<T>
    {
        private readonly IndexatingField<T> _indField;
        public IndexatingFieldSearcher(IndexatingField<T> indField, IObjectComparer<T> comparer)
        {
            _indField = indField;
        }

        public List<int> FindSimilarObjectsIndexes(T element)
        {
            return _indField.GetSimilarNodeIndexes(element);
        }
    }
}
