/*
 * Bounded queue of worker results that keeps the item last passed to _TryEnqueue, and its _Shrink
 * chooses a policy from that item. Non-media items use the base shrink. A media non-key frame
 * triggers no trimming. A media key frame trims the oldest video or JPEG frames one key-frame
 * group at a time and also drops independent frames. Trimming works on a list copy, and Items is
 * replaced only if something was removed.
 */
using System.Collections.Generic;
using System.Linq;
using ResultItem = RawHttpDataWorker.ResultItem;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.RawProcessors.Queues
{
    internal class RawHttpDataWorkerResultQueue : DataQueue<ResultItem>
    {
        private ResultItem _lastEnqueuedData;

        public RawHttpDataWorkerResultQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, needFullDecode, isVisualizatorQueue)
        {
        }

        public RawHttpDataWorkerResultQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        public RawHttpDataWorkerResultQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        protected override bool _TryEnqueue(ResultItem data)
        {
            // This must be recorded before the base call, because _Shrink relies on it; it holds
            // the item that was offered, whether or not the base accepts it.
            _lastEnqueuedData = data;
            return base._TryEnqueue(data);
        }

        protected override bool _Shrink()
        {
            if (!_lastEnqueuedData.IsMedia())
            {
                return base._Shrink();
            }
            if (!_lastEnqueuedData.IsKeyFrame())
            {
                return false;
            }

            var removed = false;
            var frames = new List<ResultItem>(Items);
            // Trimming starts only if either count exceeds MaxItemsSize, but inside the loop
            // independent frames are removed until no more than halfSize remain.
            var independentDone = frames.Count(frame => frame.IsIndependent()) <= MaxItemsSize;
            var droppableDone = frames.Count(frame => frame.IsVideoOrJpeg()) <= MaxItemsSize;
            var halfSize = MaxItemsSize / 2;

            var index = 0;
            while (index < frames.Count)
            {
                if (droppableDone && independentDone)
                {
                    break;
                }

                var current = frames.ElementAt(index);
                if (current != null && current.IsVideoOrJpeg() && !droppableDone)
                {
                    var keyIndex = frames.FindNextIndependentIndex(index);
                    if (keyIndex == -1)
                    {
                        droppableDone = true;
                    }
                    else if (keyIndex == index)
                    {
                        // The current frame is itself a key frame, so its whole group can go. For
                        // example, [K1, P, P, K2] gives nextKeyIndex 3; removing K1 shifts it to
                        // 2, and the two P frames before it are then deleted unless they are
                        // independent.
                        var nextKeyIndex = frames.FindNextIndependentIndex(index + 1);
                        if (nextKeyIndex != -1)
                        {
                            frames.RemoveAt(index);
                            removed = true;
                            --nextKeyIndex;
                            DeleteIndependentFrames(index, nextKeyIndex, frames);
                        }
                        else
                        {
                            droppableDone = true;
                        }
                    }
                    else
                    {
                        // The current frame comes before the key frame, so the non-independent
                        // frames up to it are removed. Index does not move, so the next pass looks
                        // at whatever has shifted into this position.
                        removed |= DeleteIndependentFrames(index, keyIndex, frames);
                    }
                }
                else
                {
                    if (current != null && current.IsIndependent() && !independentDone)
                    {
                        frames.RemoveAt(index);
                        removed = true;
                    }
                    else
                    {
                        ++index;
                    }
                }

                // Both counts are checked again after every step; for example, with MaxItemsSize
                // 10, removing independent frames stops once 5 or fewer remain.
                if (frames.Count(frame => frame.IsIndependent()) <= halfSize)
                {
                    independentDone = true;
                }
                if (frames.Count(frame => frame.IsVideoOrJpeg()) <= MaxItemsSize)
                {
                    droppableDone = true;
                }
            }

            if (removed)
            {
                Items = new Queue<ResultItem>(frames);
            }

            return removed;
        }

        /// <summary>
        /// Removes every null or non-independent frame in the range [from,
        /// independentVideoFrameIndex) and keeps the independent ones. The end index drops by one
        /// with each removal so that it keeps pointing at the same key frame.
        /// </summary>
        private bool DeleteIndependentFrames(int from, int independentVideoFrameIndex, List<ResultItem> framesList)
        {
            var removed = false;
            var i = from;
            while (i < independentVideoFrameIndex)
            {
                var frame = framesList.ElementAt(i);
                if (frame != null && frame.IsIndependent())
                {
                    ++i;
                }
                else
                {
                    framesList.RemoveAt(i);
                    removed = true;
                    --independentVideoFrameIndex;
                }
            }

            return removed;
        }
    }
}
