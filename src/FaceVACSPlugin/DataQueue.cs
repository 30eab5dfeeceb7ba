/*
 * Supplies Queue<T> storage for DataQueueBase. The base class does the locking, counting,
 * notifying and waiting, and calls these overrides inside its lock, so they do no locking of their
 * own. Items leave in arrival order, and overflow drops the oldest first.
 */
using System.Collections.Generic;

using FaceVACSPlugin.Log;

namespace FaceVACSPlugin
{
    public class DataQueue<T> : DataQueueBase<T>, IQueueWriter<T>, IQueueReader<T>
    {
        #region Поля

        protected Queue<T> data_queue;                                          // очередь данных

        #endregion

        #region Коммуникация с трекером

        protected volatile bool isNeedFullDecode;

        #endregion

        #region Конструкторы

        public DataQueue(int maxSize)
            : this(maxSize, null)
        { }

        public DataQueue(int maxSize, string groupName)
            : this(maxSize, int.MaxValue, groupName)
        { }

        public DataQueue(int maxSize, int denyToEnqueueSize, string groupName)
            : base(maxSize, denyToEnqueueSize, groupName)
        {
            data_queue = new Queue<T>(maxSize * 2);
        }

        #endregion

        #region Реализация базового класса

        protected override void _Clear()
        {
            data_queue.Clear();
        }

        /// <summary>
        /// Called after an enqueue or a MaxSize change. For example, with maxSize 3 and 5 items the
        /// two oldest are removed and true is returned.
        /// </summary>
        protected override bool _Shrink()
        {
            bool shrinked = false;
            while (data_queue.Count > maxSize)
            {
                data_queue.Dequeue();
                shrinked = true;
            }
            return shrinked;
        }

        protected override void _Enqueue(T data)
        {
            data_queue.Enqueue(data);
        }

        protected override T _Dequeue()
        {
            return data_queue.Dequeue();
        }

        protected override int _Count
        {
            get { return data_queue.Count; }
        }

        protected override void _Dispose()
        {
            // Base Dispose marks the queue disposed, under the lock, before calling this.
            data_queue = null;
        }

        #endregion

        #region Коммуникация с трекером

        /// <summary>
        /// Plain volatile flag with no lock; the last writer wins.
        /// </summary>
        public void SettIsNeedFullDecode(bool value)
        {
            isNeedFullDecode = value;
        }

        public bool IsNeedFullDecode
        {
            get { return isNeedFullDecode; }
        }

        #endregion
    }
}
