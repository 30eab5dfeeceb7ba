/*
 * Represents one node of the index tree: its child nodes, a branch similarity value and,
 * optionally, an object with its index. The constructor gives a node with no object, branch value
 * 0 and an empty child list.
 */
using System;
using System.Collections.Generic;
using Gardalor;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree
{
    [Serializable]
    public class IndexNode<T> : IFillable<IndexNodeInfo<T>>
    {
        protected const double DefaultBranchSimilarValue = 0;
        protected const int DefaultChildrenCapacity = 5;
        protected const int DefaultIndex = 0;
        
        public List<IndexNode<T>> Children { get; private set; }
        public double BranchSimilarValue { get; private set; }
        public T Object { get; private set; }
        public int Index { get; private set; }
        public bool HasObject { get; private set; }

        public NodeFlag FlagObject;

        public IndexNode()
        {
            BranchSimilarValue = DefaultBranchSimilarValue;
            Children = new List<IndexNode<T>>(DefaultChildrenCapacity);
            Index = DefaultIndex;
            HasObject = false;
            FlagObject = null;
        }

        /// <summary>
        /// Always replaces the branch value and the children, turning null Children into an empty
        /// list. Index and object change only when info.HasObject is true; otherwise the node keeps
        /// its current HasObject, Index and Object.
        /// </summary>
        public void Fill(IndexNodeInfo<T> info)
        {
            BranchSimilarValue = info.BranchSimilarValue;
            Children = info.Children ?? new List<IndexNode<T>>(DefaultChildrenCapacity);
            if (info.HasObject)
            {
                HasObject = true;
                Index = info.Index;
                Object = info.ContainedObject;
            }
        }
    }
}
