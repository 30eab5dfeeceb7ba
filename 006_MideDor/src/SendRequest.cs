/// <summary>
/// Holds one outgoing send: channel, kind, timestamp, payload, a final flag and a completion
/// callback. IsPending starts true, and the constructor leaves SequenceNumber at zero.
/// </summary>
public class SendRequest {
	public ushort SequenceNumber;

	public byte Channel;

	public byte Kind;

	public int Timestamp;

	public byte[] Payload;

	public bool IsFinal;

	public System.Action<byte[], bool> CompletedCallback;

	public bool IsPending = true;

	public SendRequest(byte channel, byte kind, int timestamp, byte[] payload, bool isFinal, System.Action<byte[], bool> completedCallback) {
		Channel = channel;
		Kind = kind;
		Timestamp = timestamp;
		Payload = payload;
		IsFinal = isFinal;
		CompletedCallback = completedCallback;
	}
}
