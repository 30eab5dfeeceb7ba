/*
 * Pairs a bitmap frame with an IsArchiveFrame flag; both are set once by the constructor and are
 * read-only afterwards.
 */
using System.Windows.Media.Imaging;

namespace FaceRecognition.Client.Common
{
    public class BitmapFrameWithType
    {
        public BitmapFrame BitmapFrame { get; }
        public bool IsArchiveFrame { get; }

        public BitmapFrameWithType(bool isArchiveFrame, BitmapFrame bitmapFrame)
        {
            IsArchiveFrame = isArchiveFrame;
            BitmapFrame = bitmapFrame;
        }
    }
}
