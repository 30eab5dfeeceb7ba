/*
 * Wires one IndexatingField into the builder and both searchers, so objects added through Builder
 * are seen by Searcher and BruteForceSearcher, which run the same nearest-four ranking. The field
 * takes its node indexes from the counter passed in, and Saver and Loader are the field's own save
 * and load types.
 */
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class IndexatingFieldFabric<T> : IndexateStructureFabricBase<T>
    {
        private CountedBase _indexCreator;
        private IObjectComparer<T> _objectComparer;
        private IndexatingField<T> _indField;

        protected override void InitializeInternal(IObjectComparer<T> objectComparer, CountedBase indexCreator)
        {
            _objectComparer = objectComparer;
            _indexCreator = new CountedBase(0);
            _indField = new IndexatingField<T>(objectComparer, indexCreator);
            Saver = new Saver<T>();
            Loader = new Loader<T>();

            Builder = new IndexatingFieldBuilder<T>(_indField, _objectComparer, _indexCreator);
            Searcher = new IndexatingFieldSearcher<T>(_indField, _objectComparer);
            BruteForceSearcher = new IndexatingFieldSearcher<T>(_indField, _objectComparer);
        }
    }
}
