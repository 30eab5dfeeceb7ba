/// <summary>
/// Holds the per-channel state of one RTP subscription: channel, payload type, bytes prepended to
/// the payload, a start-of-frame flag and optional chunk callbacks, set either from a subscription
/// snapshot or from explicit arguments. PayloadMap records the last sequence number seen for each
/// payload type.
/// </summary>
public class RtpPacketInfo {
	//<summary>
	//Хранит информацию об упакованном буфере.
	//</summary>

	public uint? Timestamp;
	/// <summary>
	/// Neither constructor sets this field, so it stays 0 until assigned.
	/// </summary>
	public long CaptureTime;
	public int Channel;
	public int Duration;
	public int PayloadType;
	public byte[] Payload;
	public bool IsStartOfFrame;
	public System.Action<Basic.Data.ByteDataChunk, bool, double> ChunkCallback;
	public System.Action<Basic.Data.ByteDataChunk> ChunkDoneCallback;

	//<summary>
	//Последний номер последовательности для каждого типа полезной нагрузки.
	//</summary>
	public System.Collections.Generic.Dictionary<int, int> PayloadMap = new System.Collections.Generic.Dictionary<int, int>();

	/// <summary>
	/// The two callbacks are not copied from the snapshot and remain null.
	/// </summary>
	public RtpPacketInfo(RtpSubscriptionSnapshot snapshot) {
		Channel = snapshot.Channel;
		Duration = snapshot.Ssrc;
		PayloadType = snapshot.PayloadType;
		Payload = snapshot.PrependedBytes;
		IsStartOfFrame = snapshot.PrependOnNewSequence;
	}

	public RtpPacketInfo(
		int channel,
		int duration,
		int payloadType,
		byte[] payload,
		bool isStartOfFrame,
		System.Action<Basic.Data.ByteDataChunk, bool, double> chunkCallback = null,
		System.Action<Basic.Data.ByteDataChunk> chunkDoneCallback = null
	) {
		Channel = channel;
		Duration = duration;
		PayloadType = payloadType;
		Payload = payload;
		IsStartOfFrame = isStartOfFrame;
		ChunkCallback = chunkCallback;
		ChunkDoneCallback = chunkDoneCallback;
	}
}
