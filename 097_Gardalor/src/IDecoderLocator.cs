/*
 * Declares a single lookup that answers a decoder request with the frame size it yields.
 */
using Gardalor.PlatformInvoke.FFmpeg;
using Gardalor;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.GraphicsMath;
using Gardalor.Log;

public interface IDecoderLocator
{
    FrameSize GetFrameSize(DecoderRequest request);
}
