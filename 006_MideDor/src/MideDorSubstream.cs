using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Data;
using System.Windows;

/// <summary>
/// Turns the camera's multipart motion monitor stream into motion zone reports. Any 'H' chunk
/// reports the whole frame as moving, and the first other chunk after that clears it.
/// </summary>
public class MotionEventStream3 : MotionSubStreamDevice {
	bool _isMove;
	/// <summary>
	/// A single zone covering the whole normalized frame, since the stream carries no zone
	/// geometry.
	/// </summary>
	Rect[] _zones = { new Rect(0, 0, 1, 1) };

	public MotionEventStream3(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
	}

	protected override bool PrepareConnection(CancellationToken t) {
		// The host part falls back to the whole address string, and the port falls back to 80.
		// int.Parse throws if the port text is not numeric.
		ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		auxiliaryText = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";

		auxiliaryLabel = $"http://{ipAddress}:{port}{auxiliaryText}";
		// Reset so that a reconnect does not send a stale clear before any new 'H' arrives.
		_isMove = false;
		return base.PrepareConnection(t);
	}

	protected override void ReadMotionEvents(CancellationToken t) {
		var srt = frameAssembler.CreateParser<PatternParser2>(frameSource);
		while(!t.IsCancellationRequested) {
			var chank = srt.ReadChunk(t);
			HandlerChank(chank);
		}
	}

	protected override TransportPattern CreateMotionPattern() {
		// Each frame begins at "motion:", and CRLF precedes that border.
		byte[] frameSignature = { (byte) 'm', (byte) 'o', (byte) 't', (byte) 'i', (byte) 'o', (byte) 'n', (byte) ':' };
		byte[] preliminaryMarker = { 0x0D, 0x0A };
		return new PatternParser3(EndFrameParser, frameSignature, preliminaryMarker, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.NoBorders);
	}

	void HandlerChank(ByteDataChunk chank) {
		var responseCode = chank[0];
		switch(responseCode) {
		case 72://'H'
			_isMove = true;
			SendMoveZones(_zones);
			break;
		default:
			// A clear is sent only once per motion episode, so repeated idle chunks stay silent.
			if(!_isMove) return;
			_isMove = false;
			// Calling with no zones reports that motion has ended.
			SendMoveZones();
			break;
		}
	}
}

public class PacketHeader8 {
	public readonly int MessageType;
	public readonly byte[] Head;
	public readonly int PayloadLength;
	public readonly byte Type;
	public readonly int ExtendedLength;
	public PacketHeader8(byte[] param, int startPositionn, int length) {
		MessageType = param[startPositionn];
		Head = new byte[1] { param[startPositionn] };
		// A 16-bit little-endian length plus a fixed 23. For example, bytes 0x10,0x00 give 16 + 23
		// = 39.
		PayloadLength = (param[startPositionn + 1] | param[startPositionn + 2] << 8) + LengthAdjustment;
		Type = param[startPositionn + 3];
		// Byte 4 is skipped. ExtendedLength is read little-endian from bytes 5 and 6, so the input
		// needs at least 7 bytes from the start position.
		ExtendedLength = param[startPositionn + 5] | param[startPositionn + 6] << 8;
	}

	public static readonly int LengthAdjustment = 23;
	public static readonly int FormatVersion = 1;
	public static readonly byte[] FlagBytes = { 0x01 };
}

public class ChunkCallbackRegistration {
	public Action<ByteDataChunk> OnChunk;
	public byte ChunkType;

	public ChunkCallbackRegistration(Action<ByteDataChunk> handlerMethod, byte type) {
		OnChunk = handlerMethod;
		ChunkType = type;
	}
}
