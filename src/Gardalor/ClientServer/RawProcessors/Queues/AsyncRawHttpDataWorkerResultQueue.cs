/*
 * A bounded frame queue whose shrink step trims frames from the source of the most recently
 * enqueued frame. Non-media frames use the base policy. Shrinking happens only when that last
 * frame is an image or I-frame. The queue's items are copied into a list and trimmed there. The
 * list is written back only if something was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.RawProcessors.Queues
{
	class AsyncRawHttpDataWorkerResultQueue : AsyncDataQueue<MediaFrame>
	{
		private MediaFrame _lastEnqueuedData;

		public AsyncRawHttpDataWorkerResultQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false) : base(maxItemsSize, needFullDecode, isVisualizatorQueue)
		{
		}

		protected override bool _TryEnqueue(MediaFrame data)
		{
			_lastEnqueuedData = data;
			return base._TryEnqueue(data);
		}

		protected override bool _Shrink()
		{
			if (!_lastEnqueuedData.IsMedia())
			{
				return base._Shrink();
			}
			if (!_lastEnqueuedData.IsImageOrIFrame())
			{
				return false;
			}
			Guid queryId = _lastEnqueuedData.SourceId;
			bool removed = false;
			List<MediaFrame> frames = new List<MediaFrame>(((DataQueue<MediaFrame>)this).Items);
			// This flag tracks audio, not key frames. Audio is trimmed only when it exceeds
			// MaxItemsSize, and then down to half of it.
			bool independentFramesFit = frames.Count((MediaFrame i) => i.SourceId == queryId && i.IsAudio()) <= MaxItemsSize;
			bool keyFramesFit = frames.Count((MediaFrame i) => i.SourceId == queryId && i.IsVideoOrJpeg()) <= MaxItemsSize;
			// For example, with MaxItemsSize 10, audio trimming starts above 10 frames and stops
			// at 5 or fewer.
			int halfSize = MaxItemsSize / 2;
			int index = 0;
			while (index < frames.Count && (!keyFramesFit || !independentFramesFit))
			{
				MediaFrame frame = frames.ElementAt(index);
				if (frame == null || frame.SourceId != queryId)
				{
					index++;
					continue;
				}
				if (frame.IsVideoOrJpeg() && !keyFramesFit)
				{
					int nextKeyFrameIndex = frames.IndexOfIndependentFrame(index, queryId);
					if (nextKeyFrameIndex == -1)
					{
						keyFramesFit = true;
					}
					else if (nextKeyFrameIndex == index)
					{
						// When the current frame is itself a key frame, it and the frames up to
						// the next key frame are dropped, removing a whole group. The decrement
						// accounts for the index shift caused by RemoveAt. The latest key frame is
						// always kept.
						int followingKeyFrameIndex = frames.IndexOfIndependentFrame(index + 1, queryId);
						if (followingKeyFrameIndex != -1)
						{
							frames.RemoveAt(index);
							removed = true;
							followingKeyFrameIndex--;
							DeleteIndependentFrames(index, followingKeyFrameIndex, queryId, frames);
						}
						else
						{
							keyFramesFit = true;
						}
					}
					else
					{
						// When the current frame is not a key frame, frames up to the next key
						// frame are dropped, so playback resumes at a key frame.
						removed |= DeleteIndependentFrames(index, nextKeyFrameIndex, queryId, frames);
					}
				}
				else if (frame.IsAudio() && !independentFramesFit && frame.SourceId == queryId)
				{
					frames.RemoveAt(index);
					removed = true;
				}
				else
				{
					index++;
				}
				if (frames.Count((MediaFrame i) => i.SourceId == queryId && i.IsAudio()) <= halfSize)
				{
					independentFramesFit = true;
				}
				if (frames.Count((MediaFrame i) => i.SourceId == queryId && i.IsVideoOrJpeg()) <= MaxItemsSize)
				{
					keyFramesFit = true;
				}
			}
			if (removed)
			{
				((DataQueue<MediaFrame>)this).Items = new Queue<MediaFrame>(frames);
			}
			return removed;
		}

		/// <summary>
		/// Removes null frames and non-audio frames of queryId in the range from up to the end
		/// index, skipping audio and other sources. The end index shrinks with each removal.
		/// </summary>
		private bool DeleteIndependentFrames(int from, int independentVideoFrameIndex, Guid queryId, List<MediaFrame> framesList)
		{
			bool result = false;
			int i = from;
			while (i < independentVideoFrameIndex)
			{
				MediaFrame frame = framesList.ElementAt(i);
				if (frame != null && (frame.IsAudio() || frame.SourceId != queryId))
				{
					i++;
					continue;
				}
				framesList.RemoveAt(i);
				result = true;
				independentVideoFrameIndex--;
			}
			return result;
		}
	}
}
