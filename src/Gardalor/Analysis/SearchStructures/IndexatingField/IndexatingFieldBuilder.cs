/*
 * Adapts IndexatingField to the builder interface. Each added object goes through AddValue, and
 * the index of the node it joined or created comes back as a one-element list.
 */
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class IndexatingFieldBuilder<T> : IIndexStructureBuilder<T>
    {
        private readonly IndexatingField<T> _indField;

        public IndexatingFieldBuilder(IndexatingField<T> indField, IObjectComparer<T> comparer, CountedBase creator)
        {
            _indField = indField;
        }

        public List<int> AddObjectAndReturnIndexes(T newObj)
        {
            var answer = new List<int>();
            var add = _indField.AddValue(newObj);
            answer.Add(add);

            return answer;
        }
    }
}
