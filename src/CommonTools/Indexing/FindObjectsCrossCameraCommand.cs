/*
 * This command carries one full frame. The constructor copies the size, stride, bits per pixel,
 * byte array and timestamp of an ImageData into fields.
 */
using System;
using Gardalor;
using Gardalor.Commands.CommandAttributes;

namespace CommonTools.Indexing
{
    [Serializable]
    [GardalorSerializable]
    [NeedVideoAnalyticsServer]
    public class FindObjectsCrossCameraCommand
    {
        private readonly int _width;

        private readonly int _height;

        private readonly int _stride;

        private readonly int _bitsPerPixel;

        private readonly byte[] _bytes;

        private readonly DateTime _timestamp;

        /// <summary>
        /// Each read builds a new ImageData from the stored fields instead of returning the one
        /// that was passed in.
        /// </summary>
        public ImageData FullFrame => new ImageData(_width, _height, _bytes, _timestamp, _bitsPerPixel, _stride);

        public FindObjectsCrossCameraCommand(ImageData fullFrame)
        {
            _width = fullFrame.Width;
            _height = fullFrame.Height;
            _stride = fullFrame.Stride;
            _bitsPerPixel = fullFrame.BitsPerPixel;
            // The field holds the same array that Data returned, not a copy.
            _bytes = fullFrame.Data;
            _timestamp = fullFrame.Timestamp;
        }
    }
}
