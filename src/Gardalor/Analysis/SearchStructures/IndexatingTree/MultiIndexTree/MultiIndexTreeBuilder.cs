/*
 * Inserts objects into the shared multi-parent index tree. For each object it finds up to eight
 * nearest nodes with AcceptableNodesFinder. If the nearest is within the comparer's similar value
 * times 1.05, the object counts as already indexed and the indexes of all front nodes within that
 * limit are returned. Otherwise the object gets a new node with a fresh index, attached under
 * every front node no farther than three times the nearest distance, and an empty list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
    public class MultiIndexTreeBuilder<T> : SearchStructures.SearchInterfaces.IIndexStructureBuilder<T>
    {
        private const double MaxDistanceRatioToAdd = 3;
        private const int BuilderFrontNodesCount = 8;
        
        private IndexNodeInfo<T> _nodeInfo;
        private readonly CountedBase _indexCreator;
        private readonly SearchStructures.SearchInterfaces.IObjectComparer<T> _comparer;
        private readonly double _similarValue;
        private const double SimilarCoeff = 1.05;
        private readonly AcceptableNodeList<T> _acceptableNodes;
        public IndexNode<T> TreeRoot { get; private set; }

        public MultiIndexTreeBuilder(IndexNode<T> treeRoot, CountedBase indexCreator, SearchStructures.SearchInterfaces.IObjectComparer<T> comparer)
        {
            _indexCreator = indexCreator;
            _comparer = comparer;
            _similarValue = _comparer.SimilarValue*SimilarCoeff;
            TreeRoot = treeRoot;
            _acceptableNodes = new AcceptableNodeList<T>(BuilderFrontNodesCount);
        }

        public List<int> AddObjectAndReturnIndexes(T newObj)
        {
            AcceptableNodesFinder<T>.FillAcceptableNodes(TreeRoot, newObj, _acceptableNodes, _comparer);
            return GetIndexes(newObj, _acceptableNodes);
        }

        private List<int> GetIndexes(T newObj, AcceptableNodeList<T> acceptableNodes)
        {
            var nodes = acceptableNodes.GetAllNodes();
            var result = new List<int>(acceptableNodes.Count);
            // The list always has an entry because the root is offered first; if the root is the
            // only entry its distance is MaxValue, the else branch runs, maxDistance overflows to
            // infinity, and the new node goes under the root.
            var nearestDistance = nodes[0].Distance;

            if (nearestDistance < _similarValue)
            {
                foreach (var node in nodes)
                {
                    if(node.Distance > _similarValue)
                        break;

                    result.Add(node.Node.Index);
                }
            }
            else
            {
                // With a nearest distance of 2 the limit is 6, so front nodes at 2, 5 and 6 all
                // gain the new node as a child while one at 7 ends the loop; the break relies on
                // the ascending order.
                var maxDistance = nearestDistance * MaxDistanceRatioToAdd;
                var newIndexNode = CreateNode(newObj);

                foreach (var node in nodes)
                {
                    if(node.Distance > maxDistance)
                        break;

                    node.Node.Children.Add(newIndexNode);
                }
            }

            return result;
        }

        /// <summary>
        /// Draws the next index from the counter and fills the node through the reused _nodeInfo
        /// field; counter values are used up only by objects that get new nodes.
        /// </summary>
        private IndexNode<T> CreateNode(T newObject)
        {
            var newIndex = _indexCreator.NextValue();
            var node = new IndexNode<T>();

            _nodeInfo.HasObject = true;
            _nodeInfo.ContainedObject = newObject;
            _nodeInfo.Index = newIndex;
            _nodeInfo.BranchSimilarValue = 0;

            node.Fill(_nodeInfo);

            return node;
        }
    }
}
