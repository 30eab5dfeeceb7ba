using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor
{
    /// <summary>
    /// Referenced items (RTP packets, stretches of bytes) that it holds a reference of each of: disposing it
    /// disposes those references, and the items themselves live on while their other holders keep them.
    /// </summary>
    public class ReferencedEnumerable<T> : IEnumerable<T>, IDisposable where T : IDisposable
    {
        protected readonly List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (var item in Items)
                item.Dispose();
            Items.Clear();
        }

        /// <summary>A reference of its own to the item: referenced data gives a copy of its reference, bytes a
        /// sub-stretch over all of them.</summary>
        protected static T CreateReference(T item)
        {
            var data = item as IReferencedData;
            if (data != null)
                return (T)data.CreateReferencedCopy();
            var bytes = item as IReferencedBytes;
            if (bytes != null)
                return (T)bytes.CreateSubReferencedBytes(0, bytes.Length);
            throw new NotSupportedException(typeof(T).FullName + " is not referenced data");
        }
    }

    /// <summary>
    /// Referenced items collected one by one: Add takes a reference of its own, so the caller disposes its own.
    /// </summary>
    public class ReferencedList<T> : ReferencedEnumerable<T> where T : IDisposable
    {
        public void Add(T item)
        {
            Items.Add(CreateReference(item));
        }

        /// <summary>A list holding new references of the same items, for the caller to dispose.</summary>
        public ReferencedList<T> CreateReferencedListCopy()
        {
            var copy = new ReferencedList<T>();
            copy.Items.AddRange(Items.Select(CreateReference));
            return copy;
        }
    }
}
