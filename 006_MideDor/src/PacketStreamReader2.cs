/*
 * Reads length-prefixed packets from a stream into the inherited frame buffer and hands each
 * payload to callbacks. ReadFrames first buffers a fixed-size header and checks its leading word
 * and sizes. It then keeps reading until the whole packet is buffered, takes the payload from the
 * packet's end, and passes it to every holder whose channel id matches the header flags. Leftover
 * bytes are moved to the buffer start, so each header is parsed from offset zero. A bad marker or
 * size, or a read returning no data mid-packet, throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Helpers;
using MacroscopSDK;

using Gardalor.RealTimeFrameProviding;

using Basic.Devices.ConnectionResources;
using Basic.Devices.Service;
using Basic.Devices.Service.AlarmInput;
using Basic.Devices.Service.Controller;
using Basic.Devices.Service.CustomMixed;
using Basic.Devices.Service.Events;
using Basic.Devices.Service.IO;
using Basic.Devices.Service.PTZ;
using Basic.Devices.Service.Relay;
using Basic.Devices.Service.Velocity;
using Basic.Devices.Service.Video;
using Basic.TaggedParameters;
using Basic.Logging;

public class PacketStreamReader2 : StreamFrameReader
{
	private List<FrameCallbackHolder> frameCallbacks;

	
	public PacketStreamReader2(Stream stream, List<FrameCallbackHolder> callbacks):base (stream)
	{
		this.frameCallbacks = callbacks;
		// A header is parsed only once at least this many unconsumed bytes are buffered.
		this.PendingLength = FrameHeader.DerivedOffset;
	}
	
	public void ReadFrames(CancellationToken cancellationToken)
	{
		int readTotalBytes = 0;
		// Each pass reads at most one header's worth of bytes. The loop ends without an error when
		// Read returns 0, or when cancellation is seen after a read.
		while ((readTotalBytes = this.InputStream.Read(this.FrameBuffer, this.WritePosition, (FrameHeader.DerivedOffset))) > 0 && !cancellationToken.IsCancellationRequested)
		{
			this.WritePosition += readTotalBytes;
			// BytesAvailable counts bytes between FrameOffset and WritePosition that are not yet
			// consumed.
			this.BytesAvailable = this.WritePosition - this.FrameOffset;
			if (readTotalBytes <= 0)
			{
				throw new Exception("Ошибка чтения из сокета 1");
			}
			if (this.BytesAvailable >= this.PendingLength)
			{
				FrameHeader header = new FrameHeader(this.FrameBuffer, (this.FrameOffset), FrameHeader.DerivedOffset); // получае описание фрейма для разбора
				if (header.LeadingWord == FrameHeader.MaxCode)
				{
					// Rejects a packet shorter than its header or too big for the rest of the
					// buffer. Also rejects a payload that is negative or larger than the whole
					// packet.
					if (header.DerivedLimit < FrameHeader.DerivedOffset || header.DerivedLimit > this.FrameBuffer.Length - this.FrameOffset
						|| header.PayloadSize < 0 || header.PayloadSize > header.DerivedLimit)
					{
						throw new Exception("Неверная длина GarvoLix пакета: " + header.DerivedLimit + ", данные: " + header.PayloadSize + ".");
					}
					// Asks only for the missing bytes; e.g. DerivedLimit 100 with 40 buffered
					// requests 60.
					while (this.BytesAvailable < header.DerivedLimit)
					{
						readTotalBytes = this.InputStream.Read(this.FrameBuffer, this.WritePosition, (header.DerivedLimit - this.BytesAvailable));
						this.WritePosition += readTotalBytes;
						this.BytesAvailable = this.WritePosition - this.FrameOffset;
						if (readTotalBytes <= 0)
						{
							throw new Exception("Ошибка чтения из сокета 2");
						}
					}
					// FrameOffset now sits at the packet's end, so the payload is the last
					// PayloadSize bytes before it.
					this.FrameOffset += header.DerivedLimit; // прибавляем значение, пока не собьёмся
					this.BytesAvailable = this.WritePosition - this.FrameOffset;
					// A separate array keeps the payload intact after the buffer is compacted and
					// refilled.
					byte[] frameData = new byte[header.PayloadSize];
					Buffer.BlockCopy(this.FrameBuffer, this.FrameOffset - header.PayloadSize, frameData, 0, header.PayloadSize);
					// Every matching holder receives the same array; holders with other channel
					// ids are skipped.
					foreach (FrameCallbackHolder holder in this.frameCallbacks)
					{
						if (holder.ChannelId == header.FrameFlags)
						{
							holder.FrameCallback(frameData, header.TypeByte);
						}
					}
				}
				else
				{
					// Builds a space-separated decimal dump of the header bytes for the error
					// message.
					String fs = null;
					for (int index = 0; index < FrameHeader.DerivedOffset; index++)
					{
						fs = fs + this.FrameBuffer[this.FrameOffset + index].ToString() + " ";
					}
					throw new Exception("Неверный идентификатор GarvoLix пакета. Данные начинаются на " + fs + "  .");
				}

				// E.g. WritePosition 30 and FrameOffset 20 move 10 bytes to index 0, and
				// WritePosition becomes 10.
				if (this.BytesAvailable != 0) // значит прочтено неполное число байт - переносим их на начало стека
				{
					Buffer.BlockCopy(this.FrameBuffer, this.FrameOffset, this.FrameBuffer, 0, this.BytesAvailable);
				}
				this.FrameOffset = 0;
				this.WritePosition = this.BytesAvailable;
			}
		}
	}
}
