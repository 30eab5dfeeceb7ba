/*
 * Inserts objects into the tree under TreeRoot and returns the index each object is matched to.
 * The walk starts at the root. A node whose object lies within SimilarValue of the new object
 * absorbs it and returns its own index. Otherwise the walk moves to the nearest child while that
 * child's distance stays within the child's branch value. Where the walk stops, a new child with
 * the next counter index is attached. Branch values shrink with depth toward SimilarValue.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.VantagePointTree
{
    public class VantagePointTreeBuilder<T> : IIndexStructureBuilder<T>
    {
        public const int DefaultChildCapacity = 5;

        private const double BranchSimilarWeight = 3;
        private IndexNodeInfo<T> _nodeInfo;
        private readonly CountedBase _indexCreator;
        private readonly IObjectComparer<T> _comparer;
        private readonly double _similarValue;

        public IndexNode<T> TreeRoot { get; private set; }

        public VantagePointTreeBuilder(IndexNode<T> treeRoot, CountedBase indexCreator, IObjectComparer<T> comparer)
        {
            _indexCreator = indexCreator;
            _comparer = comparer;
            _similarValue = _comparer.SimilarValue;
            TreeRoot = treeRoot;
        }

        /// <summary>
        /// The result always holds one index: an existing node's for a similar object, or a new
        /// node's. A root without an object and without children makes the first insert a root
        /// child.
        /// </summary>
        public List<int> AddObjectAndReturnIndexes(T newObj)
        {
            IndexNode<T> curr = TreeRoot;
            while (true)
            {
                if (curr.HasObject && GetDistance(curr.Object, newObj) <= _similarValue)
                    return new List<int>() { curr.Index };
                List<IndexNode<T>> children = curr.Children;
                if (children.Count == 0)
                {
                    var index = AddChildAndReturnIndex(curr, newObj);
                    return new List<int>() { index };
                }
                double minDistance;
                IndexNode<T> nearestChild = GetNearestChild(children, newObj, out minDistance);
                // A nearest child farther away than its own branch value puts the object outside
                // that branch, so the object becomes a new sibling under curr instead of
                // descending.
                if (minDistance > nearestChild.BranchSimilarValue)
                {
                    var index = AddChildAndReturnIndex(curr, newObj);
                    return new List<int>() { index };
                }
                curr = nearestChild;
            }
        }

        /// <summary>
        /// Scans the children in order, and ties keep the earliest child; it is called here only
        /// with a non-empty list.
        /// </summary>
        private IndexNode<T> GetNearestChild(List<IndexNode<T>> children, T patternObj, out double minDistance)
        {
            minDistance = double.MaxValue;
            IndexNode<T> nearest = null;
            foreach (IndexNode<T> child in children)
            {
                double distance = GetDistance(child.Object, patternObj);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearest = child;
                }
            }
            return nearest;
        }

        private int AddChildAndReturnIndex(IndexNode<T> node, T newObject)
        {
            double childBranchSimilarValue = GetBranchSimilarValue(node.BranchSimilarValue);
            int newNodeIndex = GetNextIndex();

            var child = new IndexNode<T>();
            // _nodeInfo is reused for every child, and these four values are set before each Fill
            // so none carries over from the previous child.
            _nodeInfo.HasObject = true;
            _nodeInfo.ContainedObject = newObject;
            _nodeInfo.Index = newNodeIndex;
            _nodeInfo.BranchSimilarValue = childBranchSimilarValue;
            child.Fill(_nodeInfo);
            node.Children.Add(child);

            return newNodeIndex;
        }

        protected int GetNextIndex()
        {
            return _indexCreator.NextValue();
        }

        /// <summary>
        /// Takes a weighted mean of SimilarValue (weight 1) and the parent's value (weight 3).
        /// Example: SimilarValue 1 with a root value of 4 gives children (1 + 12) / 4 = 3.25 and
        /// grandchildren (1 + 9.75) / 4 = 2.6875.
        /// </summary>
        private double GetBranchSimilarValue(double parentBranchSimilarValue)
        {
            return (_similarValue + parentBranchSimilarValue * BranchSimilarWeight) / (BranchSimilarWeight + 1);
        }

        protected double GetDistance(T searchedObj, T patternObject)
        {
            return _comparer.GetDistance(searchedObj, patternObject);
        }
    }
}
