/*
 * Holds sound frames and trims overflow down to a desired size rather than to the maximum. The
 * base Enqueue calls _Shrink once the count passes MaxItemsSize, and Shrink lets callers run the
 * same trim. Oldest frames are dropped first, because the base queue dequeues from the front.
 */
using Gardalor.Frames.Sound;
using Basic;
using Basic.Queues;

namespace Basic.Queues
{
    public class OutputSoundQueue: DataQueue<RawSoundFrame>
    {
        private int _desiredSize;
        public const int DequeueSoundTimeout = 1000;

        public int DesiredSize
        {
            get { return _desiredSize; }
            set { _desiredSize = value; }
        }

        /// <summary>
        /// DesiredSize stays 0 here unless set later, so the first overflow trim empties the whole
        /// queue.
        /// </summary>
        public OutputSoundQueue(int maxItemsSize) : base(maxItemsSize, null, false) {}

        public OutputSoundQueue(int maxItemsSize, int desiredSize) : base(maxItemsSize, null, false)
        {
            _desiredSize = desiredSize;
        }

        public OutputSoundQueue(int maxItemsSize, int desiredSize, string groupName) : base(maxItemsSize, groupName, false)
        {
            _desiredSize = desiredSize;
        }

        protected override bool _Shrink()
        {
            bool hasShrinked = false;
            if (Items.Count > MaxSize)
            {
                // Example: MaxSize 10, DesiredSize 4, 11 frames; seven oldest are dequeued,
                // leaving 4.
                while (Items.Count > _desiredSize)
                {
                    Items.Dequeue();
                }
                hasShrinked = true;
            }

            return hasShrinked;
        }

        /// <summary>
        /// Укоротить очередь по размеру (выравнивает по желаемому размеру выходной очереди)
        /// </summary>
        public bool Shrink()
        {
            return _Shrink();
        }
    }
}
