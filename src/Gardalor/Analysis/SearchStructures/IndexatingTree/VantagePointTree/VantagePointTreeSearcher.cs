/*
 * Finds the index matching a query by walking down from the root the way insertion does, and
 * returns it as a one-element list.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.VantagePointTree
{
    public class VantagePointTreeSearcher<T> : ISearchEngine<T>
    {
        private readonly IObjectComparer<T> _comparer;
        private readonly IndexNode<T> _treeRoot;

        public VantagePointTreeSearcher(IndexNode<T> treeRoot, IObjectComparer<T> comparer)
        {
            _treeRoot = treeRoot;
            _comparer = comparer;
        }

        /// <summary>
        /// At each node, a stored object within SimilarValue returns that node's index. A node
        /// without children ends the walk with 0, and so does a nearest child farther away than the
        /// current node's branch value. Example: SimilarValue 1, root branch 4, children at
        /// distances 2.5 and 6: 2.5 is within 4, so the walk enters that child. Its object at 2.5
        /// exceeds 1, so the walk continues into its children.
        /// </summary>
        public List<int> FindSimilarObjectsIndexes(T element)
        {
            var curr = _treeRoot;
            List<int> answer = new List<int>(1);
            while (true)
            {
                if (curr.HasObject && _comparer.GetDistance(curr.Object, element) <= _comparer.SimilarValue)
                {
                    answer.Add(curr.Index);
                    return answer;
                }
                var children = curr.Children;
                if (children.Count == 0)
                {
                    // 0 is the result whenever no similar node is reached.
                    answer.Add(0);
                    return answer;
                }
                double minDistance;
                IndexNode<T> nearestChild = GetNearestChild(children, element, out minDistance);
                if (minDistance > curr.BranchSimilarValue)
                {
                    answer.Add(0);
                    return answer;
                }
                curr = nearestChild;
            }
        }

        /// <summary>
        /// Scans the children in order like the builder's, and ties keep the earliest child.
        /// </summary>
        private IndexNode<T> GetNearestChild(List<IndexNode<T>> children, T searchedObj, out double minDistance)
        {
            minDistance = double.MaxValue;
            IndexNode<T> nearest = null;
            foreach (IndexNode<T> child in children)
            {
                double distance = _comparer.GetDistance(child.Object, searchedObj);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearest = child;
                }
            }
            return nearest;
        }
    }
}
