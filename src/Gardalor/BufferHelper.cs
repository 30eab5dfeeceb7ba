using System;

namespace Gardalor
{
    /// <summary>
    /// Hands out a worker's results one at a time (used by the interactive search and cross-camera tracking workers): while
    /// fewer than keepCount results wait and the worker has not said it is done (EnqueueNext gives a negative number), the
    /// next call fills the queue through EnqueueNext; GetNext gives the oldest result, or null if none comes within the time.
    /// </summary>
    public abstract class BufferHelper<T> where T : class
    {
        protected readonly CommonTools.DataQueue.DataQueue<T> dataQueue;
        private readonly int _keepCount;
        private bool _finished;

        protected BufferHelper(Guid id, int keepCount, int maxSize)
        {
            _keepCount = keepCount;
            dataQueue = new CommonTools.DataQueue.DataQueue<T>(maxSize);
        }

        /// <summary> Set by the owner to ask the worker to stop; the worker ends its results when it sees it. </summary>
        public bool Terminated { get; set; }

        /// <summary> Puts the worker's next results in dataQueue; negative when it has no more to give. </summary>
        protected abstract int EnqueueNext();

        public T GetNext(int millisecondTimeout)
        {
            while (!_finished && dataQueue.Count < _keepCount)
            {
                if (EnqueueNext() < 0)
                    _finished = true;
            }
            return dataQueue.Dequeue(millisecondTimeout);
        }
    }
}
