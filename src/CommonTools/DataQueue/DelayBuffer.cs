using System;
using System.Collections.Generic;

namespace CommonTools.DataQueue
{
    /// <summary>
    /// Holds time-stamped items until they are due: an item is given out once the delay has passed since it came in
    /// (AsyncDecodingSystem buffers its frames' arrival so). When more than the catch-up count wait, the shorter delay
    /// applies so the buffer drains; beyond the capacity the oldest item is dropped.
    /// </summary>
    public class DelayBuffer<T> where T : class, IDisposable
    {
        private readonly double _delayMs;
        private readonly int _catchUpCount;
        private readonly int _capacity;
        private readonly double _catchUpDelayMs;
        private readonly Queue<KeyValuePair<DateTime, T>> _items = new Queue<KeyValuePair<DateTime, T>>();
        private readonly object _sync = new object();

        public DelayBuffer(double delayMs, int catchUpCount, int capacity, double catchUpDelayMs)
        {
            _delayMs = delayMs;
            _catchUpCount = catchUpCount;
            _capacity = capacity;
            _catchUpDelayMs = catchUpDelayMs;
        }

        public void Enqueue(DateTime time, T item)
        {
            lock (_sync)
            {
                _items.Enqueue(new KeyValuePair<DateTime, T>(time, item));
                while (_items.Count > _capacity)
                    _items.Dequeue().Value.Dispose();
            }
        }

        public bool HasData(DateTime now)
        {
            lock (_sync)
                return _items.Count > 0 && IsDue(_items.Peek().Key, now);
        }

        /// <summary>The oldest item if it is due, otherwise null.</summary>
        public T Dequeue(DateTime now)
        {
            lock (_sync)
                return HasData(now) ? _items.Dequeue().Value : null;
        }

        private bool IsDue(DateTime time, DateTime now)
        {
            double delay = _items.Count > _catchUpCount ? _catchUpDelayMs : _delayMs;
            return (now - time).TotalMilliseconds >= delay;
        }
    }
}
