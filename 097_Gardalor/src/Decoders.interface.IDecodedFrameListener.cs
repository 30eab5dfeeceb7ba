using Gardalor;

using Gardalor.DecodingSystem;

/// <summary>
/// Called with the status of each decoded frame.
/// </summary>
internal interface IDecodedFrameListener
{
	void OnFrameDecoded(DecodedFrameStatus status, IDecodedFrame frame);

	/// <summary>
	/// How many decoded frames the subscriber may hold at once (the decoding system's pool covers all of them).
	/// </summary>
	int MaxConcurrentUsedDecodedFrame { get; }
}
