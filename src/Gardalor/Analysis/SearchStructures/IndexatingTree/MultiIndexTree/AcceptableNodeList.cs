/*
 * Keeps the nearest nodes seen so far, up to a fixed capacity, sorted by ascending distance, and
 * marks each entry as new when it is inserted. AcceptableNodesFinder feeds candidates in through
 * AddNodes and takes out only the unexpanded ones with GetNewNodes, which clears their marks;
 * GetAllNodes then reads the final ranking. Clear resets the count so one instance can serve many
 * searches.
 */
using System.Collections.Generic;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
    //Выливаем наиболее близкие node
    internal class AcceptableNodeList<T>
    {
        /// <summary>
        /// Three parallel arrays indexed by rank; only the first Count slots hold live entries.
        /// </summary>
        private readonly IndexNode<T>[] _nodes;
        private readonly double[] _distances;
        private readonly bool[] _new;

        public int MaxAcceptableNodes { get; private set; }
        public int Count { get; private set; }

        public AcceptableNodeList(int nodesCount)
        {
            MaxAcceptableNodes = nodesCount;

            _nodes = new IndexNode<T>[MaxAcceptableNodes];
            _distances = new double[MaxAcceptableNodes];
            _new = new bool[MaxAcceptableNodes];

            Count = 0; 
        }

        public void AddNodes(List<NodeWithDistance<T>> addedNodes)
        {
            foreach (var addedNode in addedNodes)
            {
                TryAdd(addedNode);
            }
        }

        /// <summary>
        /// Scans from the worst entry toward the best and stops at the first strictly smaller
        /// distance, so a tie lands ahead of existing equal entries. With capacity 3 and distances
        /// [1,4,6], adding 5 stops at 4, inserts at rank 2 and drops 6, giving [1,4,5]; adding 7
        /// instead yields rank 3 and is rejected. Duplicates are not checked.
        /// </summary>
        private void TryAdd(NodeWithDistance<T> nodeWithDistance)
        {
            var node = nodeWithDistance.Node;
            var distance = nodeWithDistance.Distance;

            var insertIndex = Count - 1;
            for (; insertIndex >= 0; insertIndex--)
            {
                if (distance > _distances[insertIndex])
                    break;
            }
            insertIndex++;

            if (insertIndex == MaxAcceptableNodes)
                return;

            // When the list is full the count stays put and the shift below overwrites the last
            // slot, evicting the farthest node.
            if(Count < MaxAcceptableNodes)
                Count++;

            for (int i = Count - 1; i > insertIndex; i--)
            {
                _distances[i] = _distances[i - 1];
                _nodes[i] = _nodes[i - 1];
                _new[i] = _new[i - 1];
            }

            _distances[insertIndex] = distance;
            _nodes[insertIndex] = node;
            _new[insertIndex] = true;
        }

        /// <summary>
        /// Returns entries still marked new in distance order and clears their marks, so each entry
        /// is handed out once even if it keeps its place.
        /// </summary>
        public List<NodeWithDistance<T>> GetNewNodes()
        {
            var result = new List<NodeWithDistance<T>>(MaxAcceptableNodes);
            for (var i = 0; i < Count; i++)
            {
                if (_new[i])
                {
                    _new[i] = false;
                    var nodeWD = new NodeWithDistance<T> {Node = _nodes[i], Distance = _distances[i]};
                    result.Add(nodeWD);
                }
            }
            
            return result;
        }

        public List<NodeWithDistance<T>> GetAllNodes()
        {
            var result = new List<NodeWithDistance<T>>(MaxAcceptableNodes);
            for (var i = 0; i < Count; i++)
            {
                var nodeWD = new NodeWithDistance<T> { Node = _nodes[i], Distance = _distances[i] };
                result.Add(nodeWD);
            }

            return result;
        }

        /// <summary>
        /// Only the count is reset; stale array slots are overwritten by later inserts.
        /// </summary>
        public void Clear()
        {
            Count = 0;
        }
    }
}
