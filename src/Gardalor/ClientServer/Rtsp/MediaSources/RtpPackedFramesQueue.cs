/*
 * A bounded queue of packed frames that counts audio and video separately and trims each kind by
 * its own rule. Enqueue and dequeue keep VideoFramesCount and SoundFramesCount in step. _Shrink
 * works on a list copy of Items, disposes each frame it drops, and swaps Items only when something
 * changed. Video is cut from the front one group at a time, meaning an independent frame and the
 * dependent frames after it, while audio frames between them stay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Rtsp.MediaSources;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.Rtsp.MediaSources
{
    internal class RtpPackedFramesQueue : DataQueue<RtpPackedFrame>
    {
        public int MaxVideoSize { get; private set; }
        public int MaxSoundSize { get; private set; }
        public int VideoFramesCount { get; private set; }
        public int SoundFramesCount { get; private set; }

        public RtpPackedFramesQueue(int maxSoundSize, int maxVideoSize)
            : this(maxSoundSize, maxVideoSize, null, false)
        {
        }
        /// <summary>
        /// The base queue takes the smaller limit as its size: with 100 sound and 30 video, that is
        /// 30.
        /// </summary>
        public RtpPackedFramesQueue(int maxSoundSize, int maxVideoSize, string groupName, bool needFullDecode = false)
            : base(maxSoundSize > maxVideoSize ? maxVideoSize : maxSoundSize, groupName, needFullDecode)
        {
            MaxVideoSize = maxVideoSize;
            MaxSoundSize = maxSoundSize;
        }

        protected override bool _Shrink()
        {
            var isChanged = false;
            var rtpPackedFrames = new List<RtpPackedFrame>(Items);
            bool isSoundFramesSizeExpired;
            bool isVideoFramesSizeExpired;
            // These flags mean done, not over: each is true when its kind is already within its
            // limit, so the loop runs only while at least one kind is over.
            isSoundFramesSizeExpired = SoundFramesCount <= MaxSoundSize;
            isVideoFramesSizeExpired = VideoFramesCount <= MaxVideoSize;
            // Audio that goes over MaxSoundSize is trimmed down to half: with a limit of 100 and
            // 101 frames, 51 are removed, leaving 50.
            var halfSoundFramesSize = MaxSoundSize / 2;

            var i = 0;

            while (i < rtpPackedFrames.Count && !(isVideoFramesSizeExpired && isSoundFramesSizeExpired))
            {
                var rtpPackedFrame = rtpPackedFrames.ElementAt(i);
                if (rtpPackedFrame != null && rtpPackedFrame.IsVideo && !isVideoFramesSizeExpired)
                {
                    var nextIndependentFrame = GetNextIndependentVideoFrame(rtpPackedFrames, i);
                    if (nextIndependentFrame == -1)
                    {
                        isVideoFramesSizeExpired = true;
                    }
                    else if (nextIndependentFrame == i)
                    {
                        // The current frame is independent, so it is dropped along with the video
                        // up to the next independent frame. For [I0, P1, A2, P3, I4] this finds 4,
                        // removes I0, then clears video in indexes 0 to 2 of the shifted list,
                        // leaving [A2, I4].
                        var nnextIndependentFrame = GetNextIndependentVideoFrame(rtpPackedFrames, i + 1);
                        if (nnextIndependentFrame != -1)
                        {
                            rtpPackedFrame = rtpPackedFrames.ElementAt(i);
                            rtpPackedFrames.RemoveAt(i);
                            if (rtpPackedFrame != null)
                            {
                                rtpPackedFrame.Dispose();
                            }
                            VideoFramesCount--;
                            isChanged = true;

                            var nnextIndex = nnextIndependentFrame - 1;
                            DeleteIndependentFrames(i, nnextIndex, rtpPackedFrames);
                        }
                        else
                        {
                            // Only one independent frame remains, so it and the frames after it
                            // are kept.
                            isVideoFramesSizeExpired = true;
                        }
                    }
                    else
                    {
                        // The dependent video before the next independent frame is dropped, and
                        // any audio among it is kept.
                        isChanged |= DeleteIndependentFrames(i, nextIndependentFrame, rtpPackedFrames);
                    }
                }
                else if (rtpPackedFrame != null && !rtpPackedFrame.IsVideo && !isSoundFramesSizeExpired)
                {
                    // i is not advanced because the next frame shifts into slot i.
                    rtpPackedFrame = rtpPackedFrames.ElementAt(i);
                    rtpPackedFrames.RemoveAt(i);
                    if (rtpPackedFrame != null)
                    {
                        rtpPackedFrame.Dispose();
                    }
              
                    isChanged = true;
                    SoundFramesCount--; 

                }
                else
                {
                    ++i;
                }

                if (SoundFramesCount <= halfSoundFramesSize)
                {
                    isSoundFramesSizeExpired = true;
                }

                // Video can end below MaxVideoSize, because a whole group is removed before this
                // check runs.
                if (VideoFramesCount <= MaxVideoSize)
                {
                    isVideoFramesSizeExpired = true;
                }
            }

            if (isChanged)
            {
                Items = new Queue<RtpPackedFrame>(rtpPackedFrames);
            }
            return isChanged;
        }
     
        /// <summary>
        /// Removes and disposes each non-audio entry from index from up to, but not including, the
        /// end index. The end is decremented on each removal because later items shift left, and
        /// audio frames are stepped over and kept.
        /// </summary>
        private bool DeleteIndependentFrames(int @from, int independentVideoFrameIndex, List<RtpPackedFrame> rtpPackedFrames)
        {
            var isChanged = false;
            for (var n = from; n < independentVideoFrameIndex; )
            {
                var rtpPackedFrameT = rtpPackedFrames.ElementAt(n);
                if (rtpPackedFrameT != null && !rtpPackedFrameT.IsVideo)
                {
                    n++;
                    continue;
                }
                rtpPackedFrames.RemoveAt(n);
                if (rtpPackedFrameT != null)
                {
                    rtpPackedFrameT.Dispose();
                }
                isChanged = true;
                independentVideoFrameIndex--;
                VideoFramesCount--;
            }
            return isChanged;
        }
      
        protected override bool _TryEnqueue(RtpPackedFrame data)
        {
            // IsVideo is true for every type except G711U, so each frame lands in exactly one
            // counter.
            if (data.IsVideo)
                VideoFramesCount++;
            else if (!data.IsVideo)
                SoundFramesCount++;
            else
            {
                throw new Exception("Only sound and video frames allowed");
            }

            return base._TryEnqueue(data);
        }

        protected override RtpPackedFrame _Dequeue()
        {
            var frame = base._Dequeue();
            // A null frame from the base changes neither count.
            if (frame != null && frame.IsVideo)
                VideoFramesCount--;
            else if (frame != null && !frame.IsVideo)
                SoundFramesCount--;

            return frame;
        }
      
        /// <summary>
        /// Returns the index of the first non-null independent video frame at or after startIndex,
        /// or -1 if there is none; a startIndex at or past the end also gives -1.
        /// </summary>
        private static int GetNextIndependentVideoFrame(ICollection<RtpPackedFrame> rtpPackedFrames, int startIndex)
        {
            for (var i = startIndex; i < rtpPackedFrames.Count; i++)
            {
                var c = rtpPackedFrames.ElementAt(i);
                if (c != null && c.IsVideo && c.IsIndependentFrame)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
