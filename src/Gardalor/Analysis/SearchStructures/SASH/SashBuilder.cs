/*
 * Adds elements to a Sash whose Size is read once at construction. Once LastElementNum reaches
 * Size - 1, the builder returns null instead of adding; with Size 100000, that happens at 99999.
 * Otherwise CheckSashAndGetIndexes handles the element with the shared counter.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashBuilder<T> : IIndexStructureBuilder<T>
    {
        private readonly Sash<T> _dataSash;
        private readonly int _size;
        private readonly CountedBase _monitor;

        public SashBuilder(Sash<T> dataSash, CountedBase indexCreator)
        {
            _dataSash = dataSash;
            _size = dataSash.Size;
            _monitor = indexCreator;
        }

        public List<int> AddObjectAndReturnIndexes(T element)
        {
            if (_dataSash.LastElementNum >= _size - 1) return null;
            else return _dataSash.CheckSashAndGetIndexes(element, _monitor);
        }
    }
}
