/*
 * Stream source that passes its arguments to the base and reports wiper control as unsupported.
 */
using System;
using Gardalor.RealTimeFrameProviding;

class WiperlessStreamSource : StreamSourceBase 
{
    public WiperlessStreamSource(Func<System.IO.Stream> streamFactory, string uri)
        : base(streamFactory,  uri)
    {
        CameraParameters.WipersControlSupports = false;
    }
}
