/*
 * Parses the transport header in front of each streamed packet, which is found by a two-byte
 * signature. The header is a PackedHeader2 structure whose unmanaged size is both the minimum byte
 * count to receive and the header length. Its Flags field gives the payload length, its
 * PacketCounter is kept for continuity checks, and bit 0x100 of Major marks the last packet.
 * IsCorrect accepts every header.
 */
using System;
using Gardalor.Frames.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Utils.Structure;

internal class FrameHeader : CustomHeaderBase 
{
	#region private: Fields
	private static readonly byte[] _signature = new byte[] { 0xFF, 0x01 };
	private readonly StructureDeserializer<PackedHeader2> _deserializer = new StructureDeserializer<PackedHeader2>();
	private bool _isLast;
	private int _packetCounter;
	#endregion
	#region public: Properties

	public override int MinRecievedBytes
	{
		get { return _deserializer.UnmanagedSize; }
	}

	public override byte[] Signature
	{
		get { return _signature; }
	}

	public override bool IsCorrect()
	{
		return true;
	}
	#endregion
	#region public: Items

	public bool IsLast
	{
		get { return _isLast; }
	}

	#endregion
	#region public: Properties

	public int PacketCounter
	{
		get { return _packetCounter; }
		private set { _packetCounter = value; }
	}
	#endregion

	#region CustomHeaderBase
	protected override void _Initialize(byte[] data, int pos)
	{
		var hd = _deserializer.Deserialize(data, pos, _deserializer.UnmanagedSize);
		HeaderLength = _deserializer.UnmanagedSize;
		PayloadLength = hd.Flags;
		PacketLength = HeaderLength + PayloadLength;
		PacketCounter = hd.PacketCounter;
		_isLast = (hd.Major & 0x100) != 0;
  }
	#endregion
}
