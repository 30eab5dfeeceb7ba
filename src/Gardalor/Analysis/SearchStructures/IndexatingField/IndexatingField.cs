/*
 * Groups values into nodes by distance. Each node keeps the value that created it as its center,
 * and every added value is stored as an element tagged with its node's index. AddValue measures
 * the distance to every center through the comparer; it joins the nearest node when that distance
 * is below SimilarValue, or else opens a new node with an index from the shared counter.
 * GetSimilarNodeIndexes ranks all centers by distance to a query and returns up to four node
 * indexes.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class IndexatingField<T>
    {
        public List<Node<T>> Nodes;
        public List<Element<T>> Elements;
        private readonly IObjectComparer<T> _comparer;
        private readonly CountedBase _creator;

        public IndexatingField(IObjectComparer<T> comparer, CountedBase creator)
        {
            Nodes = new List<Node<T>>();
            Elements = new List<Element<T>>();
            _comparer = comparer;
            _creator = creator;
        }

        /// <summary>
        /// Creates a node centered on value with the next counter index and records value as that
        /// node's first element, so every center also appears in Elements.
        /// </summary>
        private int AddNode(T value)
        {
            int nodeIndex = _creator.NextValue();
            Node<T> node = new Node<T> { CentralValue = value, Index = nodeIndex };
            Nodes.Add(node);
            AddValueToNode(value, nodeIndex);

            return nodeIndex;
        }

        private void AddValueToNode(T value, int ind)
        {
            var element = new Element<T> { NodeIndex = ind, Value = value };
            Elements.Add(element);
        }
        /// <summary>
        /// Keeps the node with the smallest center distance, and strict less-than keeps the first
        /// such node on ties. Example: distances 3 and 7 with SimilarValue 5 put the value into the
        /// first node and return its index, while distances 6 and 7 open a new node.
        /// </summary>
        public int AddValue(T value)
        {
            // When Nodes is empty, the loop leaves minDist at 10000, so the value opens a new node
            // whenever SimilarValue is at most 10000.
            double minDist = 10000;
            int ind = -1;
            foreach (var node in Nodes)
            {
                var dist = GetDistToNode(value, node);
                if (dist < minDist)
                {
                    minDist = dist;
                    ind = node.Index;
                }
            }
            if (minDist < _comparer.SimilarValue)
            {
                AddValueToNode(value, ind);
            }

            else ind = AddNode(value);

            return ind;
        }
        private double GetDistToNode(T value, Node<T> node)
        {
            var id = node.CentralValue;
            return _comparer.GetDistance(value, id);
        }
        
        /// <summary>
        /// Computes each center distance once, then bubble-sorts distances and node indexes in
        /// lockstep until a pass makes no swap. Example: distances 5, 2, 9, 1, 4 for nodes 0 to 4
        /// sort to nodes 3, 1, 4, 0, 2. Equal distances keep their order in Nodes, and an empty
        /// Nodes gives an empty result.
        /// </summary>
        public List<int> GetSimilarNodeIndexes(T value)
        {
            var indexes = new List<int>();
            var answer = new List<int>();
            var dists = new List<double>();
            foreach (var node in Nodes)
            {
                indexes.Add(node.Index);
                dists.Add(GetDistToNode(value, node));
            }
            var stop = false;
            while (!stop)
            {
                stop = true;
                for (int i = 0; i < indexes.Count - 1; i++)
                {
                    if (dists[i] > dists[i + 1])
                    {
                        var tmp = dists[i];
                        dists[i] = dists[i + 1];
                        dists[i + 1] = tmp;
                        var tmpIndex = indexes[i];
                        indexes[i] = indexes[i + 1];
                        indexes[i + 1] = tmpIndex;
                        stop = false;
                    }
                }
            }
            // Returns the first four ranked indexes, or fewer when there are fewer nodes; no
            // distance cutoff is applied.
            for (int i = 0; i < indexes.Count && i < 4; i++)
            {
                answer.Add(indexes[i]);
            }

            return answer;
        }
    }

}
