/// <summary>
/// Read-only holder for one parsed packet: its buffer, offset, payload offset and length, and a
/// channel byte; PacketStreamReader checks Data against its signature and uses the payload fields.
/// </summary>
public class StreamPacket
{
	private byte[] _data;
	private int _offset;
	private int _payloadOffset;
	private int _payloadLength;
	private byte _channel;
	public byte[] Data => _data;
	public int Offset => _offset;
	public int PayloadOffset => _payloadOffset;
	public int PayloadLength => _payloadLength;
	public byte Channel => _channel;

	public StreamPacket(byte[] data, int offset, int payloadOffset, int payloadLength, byte channel)
	{
		_data = data;
		_offset = offset;
		_payloadOffset = payloadOffset;
		_payloadLength = payloadLength;
		_channel = channel;
	}
}
