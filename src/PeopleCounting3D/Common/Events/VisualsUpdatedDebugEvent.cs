/*
 * Carries one image through serialization as plain fields: the constructor unpacks an ImageData
 * into width, height, pixel bytes and timestamp, and ConvertToImageData builds a new ImageData
 * from those four values.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("54660FDD-61A2-49D8-B965-CC8772B38D85")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class VisualsUpdatedDebugEvent : RawEvent
    {
        private readonly int _depthMapWidth;
        private readonly int _depthMapHeight;
        private readonly DateTime _timestamp;
        private readonly byte[] _depthMapImage;

        public VisualsUpdatedDebugEvent(ImageData dmImageData)
        {
            _depthMapImage = dmImageData.Data;
            _depthMapWidth = dmImageData.Width;
            _depthMapHeight = dmImageData.Height;
            _timestamp = dmImageData.Timestamp;
        }

        public ImageData ConvertToImageData()
        {
            // The rebuilt ImageData always gets the fixed values 24 and 0 as its last two
            // arguments, whatever the source ImageData held, since only width, height, data and
            // timestamp are stored.
            return new ImageData(
                _depthMapWidth,
                _depthMapHeight,
                _depthMapImage,
                _timestamp,
                24,
                0);
        }
    }
}
