/*
 * Scans linearly from startIndex for the first non-null frame of the given source that is an image
 * or I-frame, returning its index, or -1 if none is found or startIndex is past the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

static class FrameListExtensions
{
	public static int IndexOfIndependentFrame(this ICollection<Gardalor.ClientServer.RawProcessors.MediaFrame> frames, int startIndex, Guid sourceId)
	{
		for (int i = startIndex; i < frames.Count; i++)
		{
			Gardalor.ClientServer.RawProcessors.MediaFrame frame = frames.ElementAt(i);
			if (frame != null && frame.SourceId == sourceId && frame.IsImageOrIFrame())
			{
				return i;
			}
		}
		return -1;
	}
}
