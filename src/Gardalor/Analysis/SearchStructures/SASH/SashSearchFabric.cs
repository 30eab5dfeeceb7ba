/*
 * Creates one Sash with the configured capacity, 100000 by default, and turns on caching of last
 * indexes. The builder, both searchers, the saver and the loader share that Sash. The comparer
 * goes to the Sash and the index counter to the builder.
 */
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashSearchFabric<T> : IndexateStructureFabricBase<T>
    {
        private Sash<T> _dataSash;
        private readonly int _size;
        private const int DefaultSize = 100 * 1000;

        public SashSearchFabric(int size = DefaultSize)
        {
            _size = size;
        }

        protected override void InitializeInternal(IObjectComparer<T> objectComparer, CountedBase indexCreator)
        {
            _dataSash = new Sash<T>(objectComparer, _size);
            _dataSash.SetCachingLastIndexes(true);
            Builder = new SashBuilder<T>(_dataSash, indexCreator);
            Searcher = new SashSearcher<T>(_dataSash);
            BruteForceSearcher = new SashBruteForceSearcher<T>(_dataSash);
            Saver = new SashSaver<T>(_dataSash);
            Loader = new SashLoader<T>(_dataSash);
        }
    }
}
