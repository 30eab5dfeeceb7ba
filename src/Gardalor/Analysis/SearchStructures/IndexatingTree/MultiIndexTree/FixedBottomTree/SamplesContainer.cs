/*
 * Growable pair of parallel arrays that stores objects with integer indexes in insertion order.
 * Capacity starts at 1024 and doubles when full, so the 1025th add grows both arrays to 2048.
 * GetObject and GetIndex do not check against the count, so a slot below capacity that was never
 * filled returns the default value.
 */
using System;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree.FixedBottomTree
{
    internal class SamplesContainer<T>
    {
        private const int StartCapacity = 1024;

        private int _capacity;
        private int _count;
        private T[] _objects;
        private int[] _indexes;

        public SamplesContainer()
        {
            _capacity = StartCapacity;
            Resize(_capacity);
            _count = 0;
        }

        public T GetObject(int i)
        {
            return _objects[i];
        }

        public int GetIndex(int i)
        {
            return _indexes[i];
        }

        public void AddSample(T obj, int index)
        {
            if (_count == _capacity)
            {
                _capacity *= 2;
                Resize(_capacity);
            }
            _objects[_count] = obj;
            _indexes[_count] = index;
            _count++;
        }

        /// <summary>
        /// Array.Resize creates an array when the reference is null and keeps existing elements
        /// when growing.
        /// </summary>
        private void Resize(int capacity)
        {
            Array.Resize(ref _objects, capacity);
            Array.Resize(ref _indexes, capacity);
        }
    }
}
