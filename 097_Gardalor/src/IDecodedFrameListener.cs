/*
 * A callback contract that receives a decoded frame together with its status.
 */
using Gardalor.DecodingSystem;

internal interface IDecodedFrameListener
{
    void OnDecodedFrame(DecodedFrameStatus p0, DecodedFrame p1);
}
