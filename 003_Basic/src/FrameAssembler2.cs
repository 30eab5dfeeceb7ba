/*
 * Builds whole frames out of successive packet payloads. A packet flagged as first in a frame
 * resets the count and sets the expected length, and later packets are copied in until that length
 * is reached. One buffer is kept and grown across frames, and one chunk object is handed back for
 * every finished frame, so the caller must use it before the next call.
 */
using System;

using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

public class FrameAssembler2
{
	private const int MaxFrameSize = 10485760;
	private const int DefaultFrameBufferSize = 30720;

	private int _frameBufferSize;

	private byte[] _frameBuffer;
	private int _bufferLength;
	private int _frameLength;
	private bool _receivingFrame;
	/// <summary>
	/// Reused for every completed frame, and its Buffer is re-pointed whenever the frame buffer is
	/// resized.
	/// </summary>
	private readonly ByteDataChunk _frameBufferChunk;

	private readonly RateLimitedLogger _overflowLogger
		= new RateLimitedLogger( 60 * 1000 * 30, false );

	public FrameAssembler2( int frameBufferSize = DefaultFrameBufferSize )
	{
		_frameBufferSize = frameBufferSize;
		_frameBuffer = new byte[ _frameBufferSize ];
		_frameBufferChunk = new ByteDataChunk( _frameBuffer, 0, 0 );
	}

	public ByteDataChunk ProcessPacket( ByteDataChunk packetPayload
		, CustomHeaderBase packetHeader )
	{
		if( packetPayload == null )
		{
			throw new ArgumentNullException( "packetPayload" );
		}

		if( packetHeader == null )
		{
			throw new ArgumentNullException( "packetHeader" );
		}

		if( packetHeader.IsFirstPacketInFrame )
		{
			_bufferLength = 0;
			_frameLength = packetHeader.FrameLength;

			// An oversized first packet is refused with null before the buffer is grown.
			if( _frameLength > MaxFrameSize )
			{
				LogFacade.LogErrorMessage(
					"Размер кадра вышел за допустимые пределы", "{578AC1D2-618B-4518-9921-02A920B91066}" );
				return null;
			}

			if( _frameLength > _frameBufferSize )
			{
				_frameBufferSize = _frameLength;
				Array.Resize( ref _frameBuffer, _frameBufferSize );
				_frameBufferChunk.Buffer = _frameBuffer;
			}

			_receivingFrame = true;
		}

		// Packets that arrive before any first packet are ignored and give null.
		if( _receivingFrame )
		{
			// Trims the caller's payload length in place so the copy cannot run past the buffer.
			// For example, with 30000 bytes buffered in a 30720 buffer, a 1400-byte payload copies
			// only 720.
			if( _bufferLength + packetPayload.Length > _frameBuffer.Length )
			{
				var lengthUpdateValue = _bufferLength + packetPayload.Length - _frameBuffer.Length;
				packetPayload.Length -= lengthUpdateValue;
			}

			Buffer.BlockCopy( packetPayload.Buffer
				, packetPayload.BeginOffset
				, _frameBuffer
				, _bufferLength
				, packetPayload.Length );

			_bufferLength += packetPayload.Length;

			if( _bufferLength > _frameLength )
			{
				_bufferLength = _frameLength;
				_overflowLogger.ThrottledDebug( "FrameBufferOverflowError"
					, "Размер кадра превысил ожидаемое значение", false );
			}

			if( _bufferLength == _frameLength )
			{
				_receivingFrame = false;
				_frameBufferChunk.BeginOffset = 0;
				_frameBufferChunk.Buffer = _frameBuffer;
				_frameBufferChunk.Length = _frameLength;
				return _frameBufferChunk;
			}
		}

		return null;
	}
}
