/*
 * Reads a packetized byte stream, joins packets into frames by fragment index, and hands each
 * frame to the first handler whose header type matches. Each packet's total length comes from its
 * header, and a whole packet is buffered before it is parsed. A packet with fragment index 128
 * starts a new frame and flushes the previous one. Later packets must carry the next index, or the
 * partial frame is dropped. A fixed keep-alive message goes out on the control stream when the
 * 5000 ms interval timer fires.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Samsung.Cameras.SNC550.Video;
using Gardalor;
using Basic.Data;


public class SdvgStreamReader : IChunkReaderInit
{
	/// <summary>
	/// Searched in order; only the first handler with a matching HeaderType receives a frame.
	/// </summary>
	private List<SdvgFrameHandler> handlers;

	private Stream controlStream;

	public override Basic.Parsing.TransportLevel.ParserType ParserType()
	{
		return Basic.Parsing.TransportLevel.ParserType.Sdvg;
	}

	public SdvgStreamReader(Stream inputStream, Stream controlStream, List<SdvgFrameHandler> handlers)
	{
		this.inputStream = inputStream;
		this.controlStream = controlStream;
		this.handlers = handlers;
	}

	/// <summary>
	/// Runs until a read returns no bytes or cancellation is seen; cancellation is checked only
	/// after a read completes.
	/// </summary>
	public void ReadFrames(CancellationToken cancellationToken)
	{
		byte[] response = new byte[256];
		int? lastKeepAlive = null;
		int frameLength = 0;
		int capacity = streamOffset;
		byte[] frameBuffer = new byte[capacity];
		// false means the next step reads a packet length from the header; true means a full
		// packet of packetLength bytes is awaited.
		bool headerRead = false;
		SdvgHeaderType headerType = SdvgHeaderType.None;
		int bytesRead = 0;
		int packetLength = 0;
		int lastFragment = 0;
		while ((bytesRead = this.inputStream.Read(this.buffer, this.bufferLength, 102400)) > 0 && !cancellationToken.IsCancellationRequested)
		{
			this.bufferLength += bytesRead;
			this.availableBytes = this.bufferLength - this.readPosition;
			if (bytesRead <= 0)
			{
				throw new Exception("Ошибка чтения из сокета 1");
			}
			if (this.availableBytes < SdvgPacket.HeaderSize)
			{
				continue;
			}
			while (this.availableBytes >= SdvgPacket.HeaderSize)
			{
				if (headerRead)
				{
					// Reads more until the whole packet is buffered. When free space (streamOffset
					// minus bufferLength) drops below one read size, unread bytes are first moved
					// to the front.
					while (this.availableBytes < packetLength)
					{
						if (streamOffset - this.bufferLength < 102400)
						{
							Buffer.BlockCopy(this.buffer, this.readPosition, this.buffer, 0, this.availableBytes);
							this.readPosition = 0;
							this.bufferLength = this.availableBytes;
						}
						this.EnsureCapacity(102400);
						bytesRead = this.inputStream.Read(this.buffer, this.bufferLength, 102400);
						this.bufferLength += bytesRead;
						this.availableBytes = this.bufferLength - this.readPosition;
						if (bytesRead <= 0)
						{
							throw new Exception("Ошибка чтения из сокета 2");
						}
					}
					SdvgPacket packet = new SdvgPacket(this.buffer, this.readPosition, packetLength);
					this.readPosition += packetLength;
					this.availableBytes = this.bufferLength - this.readPosition;
					// A signature mismatch is only logged; the packet is still processed.
					if (packet.Signature != SdvgPacket.ExpectedSignature)
					{
						Logger.LogError("СИГНАТУРА НЕ СОВПАДАЕТ!");
					}
					// A frame is delivered only when the next frame's first fragment arrives, as
					// an exact-size copy, so frameBuffer can be reused.
					if (packet.FragmentIndex == 128)
					{
						if (frameLength > 0)
						{
							byte[] frame = new byte[frameLength];
							Buffer.BlockCopy(frameBuffer, 0, frame, 0, frameLength);
							foreach (SdvgFrameHandler handler in this.handlers)
							{
								if (handler.HeaderType == headerType)
								{
									handler.FrameReceived(frame);
									break;
								}
							}
							frameLength = 0;
							lastFragment = 0;
						}
						headerType = packet.HeaderType;
						this.EnsureCapacity(ref frameBuffer, capacity, frameLength, packet.PayloadLength);
						Buffer.BlockCopy(packet.Payload, 0, frameBuffer, frameLength, packet.PayloadLength);
						frameLength += packet.PayloadLength;
						lastFragment = packet.FragmentIndex;
					}
					else if (lastFragment == packet.FragmentIndex - 1)
					{
						lastFragment = packet.FragmentIndex;
						this.EnsureCapacity(ref frameBuffer, capacity, frameLength, packet.PayloadLength);
						Buffer.BlockCopy(packet.Payload, 0, frameBuffer, frameLength, packet.PayloadLength);
						frameLength += packet.PayloadLength;
					}
					else
					{
						frameLength = 0;
						lastFragment = 0;
					}
					headerRead = false;
				}
				else
				{
					// Little-endian 16-bit length at header bytes 6 and 7, header included; bytes
					// 0x20, 0x01 give 288.
					packetLength = (int)(this.buffer[this.readPosition + 6] | (this.buffer[this.readPosition + 7] << 8));
					if (packetLength < SdvgPacket.HeaderSize)
					{
						throw new Exception("Некорректная длина пакета");
					}
					headerRead = true;
				}
			}
			// Moves any unread partial packet to the start of the buffer, so the next read appends
			// after it.
			if (this.availableBytes > 0)
			{
				Buffer.BlockCopy(this.buffer, this.readPosition, this.buffer, 0, this.availableBytes);
			}
			this.readPosition = 0;
			this.bufferLength = this.availableBytes;
			this.EnsureCapacity(102400);
			if (IntervalTimer.HasTimedOut(ref lastKeepAlive, 5000.0, false))
			{
				byte[] keepAlive = new byte[]
				{
					83,
					68,
					86,
					82,
					0,
					16,
					12,
					0,
					25,
					125,
					0,
					1,
					4,
					0,
					0,
					0
				};
				try
				{
					// With no control stream, the keep-alive is skipped and the outer read loop
					// continues.
					if (this.controlStream == null)
					{
						continue;
					}
					this.controlStream.Write(keepAlive, 0, keepAlive.Length);
					// The reply is read into response and not used. Any write or read error is
					// swallowed, so keep-alive failures never stop frame reading.
					this.controlStream.Read(response, 0, keepAlive.Length);
				}
				catch
				{
				}
			}
		}
	}
}
