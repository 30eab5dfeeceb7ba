/*
 * Finds the tree nodes closest to a query object by expanding outward from the root. The root
 * enters the list with distance MaxValue; each round takes the nodes that newly entered the list,
 * measures their children against the query and offers those nearer than their parent. Rounds stop
 * once a round admits no new node. Every offered child is tagged with one shared flag object,
 * which is switched off at the end to untag them all at once.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree.FixedBottomTree;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
    internal static class AcceptableNodesFinder<T>
    {
        /// <summary>
        /// Starting capacity per front node for the child buffer; the list grows when more children
        /// qualify.
        /// </summary>
        public const int DefaultChildCapacity = 5;

        internal static void FillAcceptableNodes(IndexNode<T> treeRoot, T newObj, 
                                                 AcceptableNodeList<T> acceptableNodes, 
                                                 IObjectComparer<T> comparer)
        {
            acceptableNodes.Clear();

            var rootND = new NodeWithDistance<T>
                             {
                                 Node = treeRoot, 
                                 Distance = double.MaxValue
                             };

            acceptableNodes.AddNodes(new List<NodeWithDistance<T>> { rootND });

            var childrenDistances = new List<NodeWithDistance<T>>(DefaultChildCapacity * acceptableNodes.MaxAcceptableNodes);

            // A fresh flag per call: a child whose flag is still set was already offered during
            // this search, which matters because one node can hang under several parents.
            var isInChildListFlag = new NodeFlag {IsFlagged = true};

            var currentNodes = acceptableNodes.GetNewNodes();
            while (currentNodes.Count > 0)
            {
                childrenDistances.Clear();

                for (int i = 0; i < currentNodes.Count; i++)
                {
                    var node = currentNodes[i].Node;
                    var distance = currentNodes[i].Distance;
                    foreach (var childNode in node.Children)
                    {
                        var flagObject = childNode.FlagObject;
                        if (flagObject != null && flagObject.IsFlagged)
                            continue;

                        var childDistance = comparer.GetDistance(childNode.Object, newObj); //расстояние от ребенка до нового объекта

                        // Only children nearer than their parent go further, and the root's
                        // MaxValue lets every child of the root qualify. Children that fail stay
                        // untagged and may be measured again from another parent.
                        if (childDistance < distance)
                        {
                            childNode.FlagObject = isInChildListFlag;
                            var childND = new NodeWithDistance<T>()
                                              {
                                                  Node = childNode,
                                                  Distance = childDistance
                                              };

                            childrenDistances.Add(childND);
                        }
                    }
                }

                acceptableNodes.AddNodes(childrenDistances);

                currentNodes = acceptableNodes.GetNewNodes();
            }

            // Switching off the shared flag frees every tagged node for later searches without
            // walking the tree; an exception from the comparer before this line leaves those nodes
            // tagged, and later calls skip them.
            isInChildListFlag.IsFlagged = false;
        }
    }
}
