/*
 * Builds the index tree components around one shared root node. The constructor creates a root
 * without an object; InitializeInternal then hands that same root to the saver, loader, builder,
 * searcher and brute-force searcher, so objects loaded or added become visible to both searchers.
 * The two searchers are separate instances of the same class, each with its own front list.
 */
using Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
    public class MultiIndexTreeFabric<T> : IndexateStructureFabricBase<T>
    {
        private readonly IndexNode<T> _treeRoot;
        private CountedBase _indexCreator;
        private IObjectComparer<T> _objectComparer;

        public MultiIndexTreeFabric()
        {
            // The root holds no object, so HasObject is false; builder and searchers start every
            // search from it.
            _treeRoot = new IndexNode<T>();
            var nodeInfo = new IndexNodeInfo<T>
            {
                BranchSimilarValue = 0,
                HasObject = false
            };

            _treeRoot.Fill(nodeInfo);
        }

        protected override void InitializeInternal(IObjectComparer<T> objectComparer, CountedBase indexCreator)
        {
            _objectComparer = objectComparer;
            _indexCreator = indexCreator;

            Saver = new TreeSaver<T>(_treeRoot);
            Loader = new TreeLoader<T>(_treeRoot);
            Builder = new MultiIndexTreeBuilder<T>(_treeRoot, _indexCreator, _objectComparer);
            Searcher = new MultiIndexTreeSearcher<T>(_treeRoot, _objectComparer);
            BruteForceSearcher = new MultiIndexTreeSearcher<T>(_treeRoot, _objectComparer);
        }
    }
}
