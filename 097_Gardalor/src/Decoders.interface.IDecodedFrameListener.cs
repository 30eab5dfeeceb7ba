using Gardalor;

using Gardalor.DecodingSystem;

/// <summary>
/// Called with the status of each decoded frame.
/// </summary>
internal interface IDecodedFrameListener
{
	void OnFrameDecoded(DecodedFrameStatus status, IDecodedFrame frame);
}
