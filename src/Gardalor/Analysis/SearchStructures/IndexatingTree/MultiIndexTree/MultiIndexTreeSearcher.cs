/*
 * Answers similarity queries over the shared tree. It uses a wider front than the builder, 24
 * nodes instead of 8, and a looser threshold, the comparer's similar value times 1.2 instead of
 * 1.05. A query fills the front with AcceptableNodesFinder and returns the indexes of front nodes
 * within the threshold, nearest first.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
    public class MultiIndexTreeSearcher<T> : ISearchEngine<T>
    {
        private readonly IObjectComparer<T> _comparer;
        private readonly IndexNode<T> _treeRoot;

        private readonly AcceptableNodeList<T> _acceptableNodes;
        private const int SearchFrontNodesCount = 24;
        private readonly double _similarValue;
        private const double SimilarCoeff = 1.2;
        
        public MultiIndexTreeSearcher(IndexNode<T> treeRoot, IObjectComparer<T> comparer)
        {
            _treeRoot = treeRoot;
            _comparer = comparer;
            _acceptableNodes = new AcceptableNodeList<T>(SearchFrontNodesCount);
            _similarValue = _comparer.SimilarValue * SimilarCoeff;
        }

        /// <summary>
        /// Calls share the front list and the node flags, so one search must finish before another
        /// starts on the same tree; the returned list is a new object and stays valid afterwards.
        /// </summary>
        public List<int> FindSimilarObjectsIndexes(T element)
        {
            AcceptableNodesFinder<T>.FillAcceptableNodes(_treeRoot, element, _acceptableNodes, _comparer);
            return GetIndexes();
        }

        //Убирает объекты на слишком большом расстоянии.
        private List<int> GetIndexes()
        {
            var nodes = _acceptableNodes.GetAllNodes();
            var result = new List<int>(_acceptableNodes.Count);

            foreach (var node in nodes)
            {
                // With a similar value of 10 the threshold is 12, so nodes at 3 and 12 are kept
                // and one at 12.5 is dropped; the root, entered at MaxValue, is never returned.
                if(node.Distance > _similarValue)
                    continue;

                result.Add(node.Node.Index);
            }

            return result;
        }
    }
}
