using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// An archived frame found near a moment: the out parameters of IArchiveEventsReader.FindVideoFrameNearest
    /// packed into one object (ArchiveReaderExtensions.FindVideoFrameNearestAsync).
    /// </summary>
    public class ArchiveFoundVideoFrame
    {
        public ArchiveFoundVideoFrame(int width, int height, int stride, int format, byte[] bytes, DateTime? frameTime)
        {
            Width = width;
            Height = height;
            Stride = stride;
            Format = format;
            Bytes = bytes;
            FrameTime = frameTime;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Stride { get; private set; }

        public int Format { get; private set; }

        public byte[] Bytes { get; private set; }

        public DateTime? FrameTime { get; private set; }
    }
}
