using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The decoding service as the server's parts use it (FrameServiceFactory implements it): builds the raw frame of a
/// type and encoding around coded data.
/// </summary>
public interface FrameDecodingService
{
    RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData);
}
