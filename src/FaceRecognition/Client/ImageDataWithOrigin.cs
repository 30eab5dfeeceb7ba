/*
 * Pairs an image frame with a flag that marks whether it is an archive frame. Both are fixed at
 * construction.
 */
using Gardalor;

namespace FaceRecognition.Client
{
    class ImageDataWithOrigin
    {
        public ImageDataWithOrigin(bool isArchiveFrame, ImageData bitmapFrame)
        {
            IsArchiveFrame = isArchiveFrame;
            BitmapFrame = bitmapFrame;
        }

        public ImageData BitmapFrame { get; }

        public bool IsArchiveFrame { get; }
    }
}
