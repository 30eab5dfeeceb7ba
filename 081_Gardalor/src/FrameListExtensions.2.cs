/*
 * Scans frames from startIndex for the first non-null key frame and returns its index, or -1 if
 * there is none; a startIndex at or past Count returns -1.
 */
using System.Linq;
using ResultItem = RawHttpDataWorker.ResultItem;
using System.Collections.Generic;

internal static class FrameListExtensions
{
    public static int FindNextIndependentIndex(this ICollection<ResultItem> frames, int startIndex)
    {
        for (var i = startIndex; i < frames.Count; ++i)
        {
            var frame = frames.ElementAt(i);
            if (frame != null && frame.IsKeyFrame())
            {
                return i;
            }
        }

        return -1;
    }
}
