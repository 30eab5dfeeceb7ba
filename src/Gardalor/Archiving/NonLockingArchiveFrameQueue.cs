using System.Collections.Concurrent;
using System.Threading;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Lock-free queue whose manual reset event wakes waiting consumers; the event can stay set
    /// while the queue is empty, so a null result is normal.
    /// </summary>
    public class NonLockingArchiveFrameQueue<T>
        where T : class
    {
        private readonly ConcurrentQueue<T> _queue;
        private readonly ManualResetEvent _wh = new ManualResetEvent(false);

        /// <summary>
        ///     Initializes a new instance of the <see cref="NonLockingArchiveFrameQueue{T}" /> class.
        /// </summary>
        public NonLockingArchiveFrameQueue()
        {
            _queue = new ConcurrentQueue<T>();
        }

        /// <summary>
        ///     Gets the count.
        /// </summary>
        public int Count
        {
            get { return _queue.Count; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has data.
        /// </summary>
        /// <value><c>true</c> if this instance has data; otherwise, <c>false</c>.</value>
        public bool HasData
        {
            get { return !_queue.IsEmpty; }
        }

        /// <summary>
        ///     Adds the frame.
        /// </summary>
        /// <param name="archiveFrame">The archive frame.</param>
        public void Enqueue(T archiveFrame)
        {
            // Null is dropped here because Dequeue uses null to mean "nothing available".
            if (archiveFrame == null)
            {
                return;
            }

            _queue.Enqueue(archiveFrame);

            // Set after enqueueing, so a woken consumer always finds this item unless another
            // consumer takes it first.
            _wh.Set();
        }
        /// <summary>
        ///     Dequeues the specified timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Archive frame from queue.</returns>
        public T Dequeue(int timeout)
        {
            //дожидаемся событие в очереди
            if (!_wh.WaitOne(timeout))
            {
                //если очередь пуста, то уходим по таймауту
                if (_queue.IsEmpty)
                {
                    // Returns null on timeout only when the queue is truly empty; otherwise the
                    // missed signal is restored and the item is taken.
                    return null;
                }

                //если в очереди есть данные, устанавливаем сигнал
                _wh.Set();
            }

            //извлекаем кадр из очереди
            T archiveFrame;

            //если кадр не извлечён, сбрасываем событие и возвращаем нулл
            if (!_queue.TryDequeue(out archiveFrame))
            {
                archiveFrame = null;
                // The event is reset only after a failed dequeue, so it stays set while items
                // remain and each later call returns at once.
                _wh.Reset();
            }


            return archiveFrame;
        }

        /// <summary>
        ///     Dequeues this instance.
        /// </summary>
        /// <returns>Archive frame from queue.</returns>
        public T Dequeue()
        {
            // A zero timeout polls without blocking.
            return Dequeue(0);
        }
    }
}
