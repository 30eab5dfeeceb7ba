/*
 * Splits a byte stream into length-prefixed chunks and routes their contents to subscribers.
 * ReadAndDispatch reads each 5-byte header, waits until the whole chunk is buffered, then either
 * delivers a single-chunk record or joins typed fragments until a closing one arrives. Each
 * delivered record is parsed as a TaggedRecord and goes to every subscriber whose RtpStreams holds
 * its tag.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ChunkDemuxStream : FrameParser
{
    private readonly List<FrameSubscriber> m_StreamFrameReceived;
    private Func<bool> m_KeepAliveFunc;

    public ChunkDemuxStream(Stream stream, List<FrameSubscriber> lStreams, Func<bool> keepAliveFunc)
        : base(stream)
    {
        this.m_StreamFrameReceived = lStreams;
        m_MinimumPacketSize = InterleavedChunk.HEADER_SIZE;
		m_KeepAliveFunc = keepAliveFunc;
    }

	/// <summary>
	/// Reads from stream buffers and invokes stream handlers
	/// </summary>
    public void ReadAndDispatch()
	{
		byte[] rtpbuf = new byte[m_BufferSize / 2];

		InterleavedChunk packet;
		Nullable<int> strmProvPollTime = null;
		// True once a header's length has been read while the chunk body is still pending; the
		// inner loop alternates between the header and body phases.
		bool fFragment = false;
		int rtpframepos = 0;
		int packetLength = 0;

		int read;
		while ((read = SourceStream.Read(m_Buffer, m_FilledSize, m_BufferReadPerTimes)) > 0)
		{
			m_FilledSize += read;
			m_BytesInBuffer = m_FilledSize - m_BufferOffset;

			if (m_BytesInBuffer < InterleavedChunk.HEADER_SIZE)
			{
				continue;
			}

			while (m_BytesInBuffer >= InterleavedChunk.HEADER_SIZE)
			{
				if (fFragment)
				{
					// Keeps reading until the full chunk is buffered. When the tail has less room
					// than one read, unconsumed bytes are first shifted to the front. Reaching end
					// of stream here abandons the partial chunk.
					while (m_BytesInBuffer < packetLength)
					{
						if (m_BufferSize - m_FilledSize < m_BufferReadPerTimes)
						{
							Buffer.BlockCopy(m_Buffer, m_BufferOffset, m_Buffer, 0, m_BytesInBuffer);
							m_BufferOffset = 0;
							m_FilledSize = m_BytesInBuffer;
						}

						FillBuffer(m_BufferReadPerTimes);
						read = SourceStream.Read(m_Buffer, m_FilledSize, m_BufferReadPerTimes);
						if (read <= 0)
						{
							return;
						}
						m_FilledSize += read;
						m_BytesInBuffer = m_FilledSize - m_BufferOffset;
					}

					packet = new InterleavedChunk(m_Buffer, m_BufferOffset, packetLength);

					m_BufferOffset += packetLength;
					m_BytesInBuffer = m_FilledSize - m_BufferOffset;

					// Type 0 is a complete record. Types 1 and 3 add their payload to the
					// reassembly buffer. Type 2 adds its part and delivers the joined record. A
					// chunk of any other type is still consumed from the buffer but is dropped.
					switch (packet.PacketType)
					{
						case 0:
							{
								var rtpPacket = new TaggedRecord(packet.Payload, 0, packet.Payload.Length);

								foreach (var strmOnFrameReceive in m_StreamFrameReceived) // идем по подписанным получателям
								{
									if (strmOnFrameReceive.RtpStreams.Contains(rtpPacket.Tag))
									{
										strmOnFrameReceive.FrameReceived(rtpPacket.Payload);
									}
								}
							}
							break;
						case 1:
							rtpframepos = AppendFragment(packet.Payload, rtpbuf, rtpframepos);
							break;
						case 2:
							rtpframepos = AppendFragment(packet.Payload, rtpbuf, rtpframepos);

							var m_rtpPacket = new TaggedRecord(rtpbuf, 0, rtpframepos);

							foreach (var strmOnFrameReceive in m_StreamFrameReceived)
							{
								if (strmOnFrameReceive.RtpStreams.Contains(m_rtpPacket.Tag))
								{
									strmOnFrameReceive.FrameReceived(m_rtpPacket.Payload);
								}
							}
							rtpframepos = 0;
							break;
						case 3:
							rtpframepos = AppendFragment(packet.Payload, rtpbuf, rtpframepos);
							break;
					}

					fFragment = false;
				}
				else
				{
					// Big-endian 16-bit length that includes the 5 header bytes: 0x01 0x2C gives
					// 300, which is a 295-byte payload.
					packetLength = ((m_Buffer[m_BufferOffset] << 8) & 0xff00) | (m_Buffer[m_BufferOffset + 1] & 0xff);
					if (packetLength < InterleavedChunk.HEADER_SIZE || packetLength > m_BufferSize)
					{
						throw new InvalidDataException("Invalid interleaved chunk length: " + packetLength);
					}
					fFragment = true;
				}
			}

			if (m_BytesInBuffer != 0)
			{
				Buffer.BlockCopy(m_Buffer, m_BufferOffset, m_Buffer, 0, m_BytesInBuffer);
			}

			m_BufferOffset = 0;
			m_FilledSize = m_BytesInBuffer;

			FillBuffer(m_BufferReadPerTimes);

			if (TimeoutChecker.GetTimeSpanrMsFromLastEvent(ref strmProvPollTime, 25000d, false))
			{
				m_KeepAliveFunc();
			}
		}
	}

	/// <summary>
	/// Copies the fragment into target at pos and returns the new end. With a 4096-byte target and
	/// pos 4000, a 100-byte fragment throws because only 96 bytes remain.
	/// </summary>
	private static int AppendFragment(byte[] fragment, byte[] target, int pos)
	{
		if (fragment.Length > target.Length - pos)
		{
			throw new InvalidDataException("Reassembled frame exceeds buffer size");
		}
		Buffer.BlockCopy(fragment, 0, target, pos, fragment.Length);
		return pos + fragment.Length;
	}
}
