/*
 * Builds a vantage point index tree around one root node that has no object and a branch value of
 * four times the comparer's SimilarValue. The builder, both searchers, the saver and the loader
 * all share that root instance. Loading therefore fills the same root the searchers walk, and
 * objects added through Builder are found by Searcher. BruteForceSearcher runs the same tree walk
 * as Searcher.
 */
using Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.VantagePointTree
{
    public class VantagePointTreeFabric<T> : IndexateStructureFabricBase<T>
    {
        private CountedBase _indexCreator;
        private IObjectComparer<T> _objectComparer;
        private IndexNode<T> _treeRoot;

        public IndexNode<T> TreeRoot { get { return _treeRoot; } }

        private double GetRootBranchValue()
        {
            return _objectComparer.SimilarValue*4;
        }

        protected override void InitializeInternal(IObjectComparer<T> objectComparer, CountedBase indexCreator)
        {
            _objectComparer = objectComparer;
            _indexCreator = indexCreator;

            _treeRoot = new IndexNode<T>();
            var info = new IndexNodeInfo<T>() { BranchSimilarValue = GetRootBranchValue(), HasObject = false };
            _treeRoot.Fill(info);

            Saver = new TreeSaver<T>(_treeRoot);
            Loader = new TreeLoader<T>(_treeRoot);

            Builder = new VantagePointTreeBuilder<T>(_treeRoot, _indexCreator, _objectComparer);
            Searcher = new VantagePointTreeSearcher<T>(_treeRoot, _objectComparer);
            BruteForceSearcher = new VantagePointTreeSearcher<T>(_treeRoot, _objectComparer);
        }
    }
}
