/*
 * Stores items of type T in a Queue<T> and supplies the storage operations that DataQueueBase<T>
 * declares as overridable: enqueue, dequeue, count, clear, shrink and dispose. Items that
 * implement Gardalor.IReferencedData are disposed when cleared, when dropped by shrinking, or when
 * the queue is disposed, but not when dequeued. After disposal Items is null, and both the count
 * and the predicate counting treat that as an empty queue.
 */
using System;
using System.Collections.Generic;

namespace CommonTools.DataQueue
{
    public class DataQueue<T> : DataQueueBase<T>
    {
        protected internal Queue<T> Items;

        /// <summary>A queue of DefaultMaxItemsSize items (the size of the streamed request processors' queues).</summary>
        public DataQueue() : this(DefaultMaxItemsSize) { }

        public const int DefaultMaxItemsSize = 512;

        public DataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false) : this(maxItemsSize, null, needFullDecode, isVisualizatorQueue) { }

        public DataQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false) : this(maxItemsSize, Int32.MaxValue, groupName, needFullDecode, isVisualizatorQueue) { }

        public DataQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode, isVisualizatorQueue)
        {
            // This is only the initial capacity; Queue<T> grows beyond it as needed.
            Items = new Queue<T>(maxItemsSize * 2);
        }

        protected override void _Clear()
        {
            foreach (var item in Items)
            {
                (item as Gardalor.IReferencedData)?.Dispose();
            }

            Items.Clear();
        }

        protected override bool _Shrink()
        {
            bool shrinked = false;
            // Drops the oldest items from the front until no more than MaxItemsSize remain, and
            // reports whether anything was removed.
            while (Items.Count > MaxItemsSize)
            {
                (Items.Dequeue() as Gardalor.IReferencedData)?.Dispose();
                shrinked = true;
            }
            return shrinked;
        }

        protected override bool _TryEnqueue(T data)
        {
            // Accepts every item; no size check is made here.
            Items.Enqueue(data);
            return true;
        }

        protected override T _Dequeue()
        {
            return Items.Dequeue();
        }

        protected override int _Count => Items?.Count ?? 0;

        protected override void _Dispose()
        {
            // A second disposal returns here, because Items is already null.
            if (Items == null)
                return;

            _Clear();
            Items = null;
        }

        public int PositiveConditionCount(Func<T, bool> predicate)
        {
            // Holds SyncObj while enumerating, and returns 0 once the queue has been disposed.
            lock (SyncObj)
            {
                int result = 0;
                if (Items != null)
                {
                    foreach (var operative in Items)
                    {
                        if (predicate(operative))
                        {
                            result++;
                        }
                    }
                }
                return result;
            }
        }
    }
}
