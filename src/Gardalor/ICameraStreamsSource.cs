using System.Collections.Generic;

namespace Gardalor
{
    /// <summary>
    /// The cameras' streams as the decoding side knows them (FrameDecoderFactory, CameraStreamSizeResolver): one entry per
    /// camera, with the sizes its streams were seen at.
    /// </summary>
    public interface ICameraStreamsSource
    {
        IEnumerable<CameraStreamsInfo> GetCameraStreams();
    }
}
