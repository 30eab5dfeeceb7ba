/*
 * Reads RTP packets that arrive interleaved on an RTSP connection and hands their payloads to
 * matching subscriptions. Each packet is framed as '$', a channel byte and a 16-bit big-endian
 * length. ReceiveFrames keeps a single read buffer and, whenever a header or a packet body is
 * incomplete, moves the unread bytes to its start and reads more after them. RTSP text replies and
 * any other unrecognised bytes are skipped up to the next '$'. After each read has been parsed, it
 * may send a keep-alive: either an RTCP receiver report with a source description, or an RTSP
 * GET_PARAMETER request.
 */
using System.Net;
using System.Threading;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Gardalor.RealTimeFrameProviding;

public class InterleavedRtpReader
{
    /// <summary>
    /// Upper bound for each Read (102400 bytes). Refills read at most ReadChunkSize - bytesRead, so
    /// the bytes held in the buffer never exceed this value, even though the buffer is twice this
    /// size.
    /// </summary>
    private const int ReadChunkSize = 0x19000;
    private System.IO.Stream ConnectionStream;
    private System.IO.Stream OutputStream;
    /// <summary>
    /// The entries are changed during reading: Id holds the last sequence number seen and IsOpen
    /// records whether that packet carried the marker.
    /// </summary>
    private List<SubscriptionInfo> Subscriptions;
    /// <summary>
    /// Supplies HasVideo, VideoPayloadType, HasAudio, the keep-alive timeout and the fields used to
    /// build the GET_PARAMETER request.
    /// </summary>
    private RtspParserBase7 session;

    public InterleavedRtpReader(Stream connectionStream, Stream outputStream, List<SubscriptionInfo> subscriptions, RtspParserBase7 rtspSession)
    {
        ConnectionStream = connectionStream;
        OutputStream = outputStream;
        Subscriptions = subscriptions;
        session = rtspSession;
    }

    /// <summary>
    /// Blocks until Read returns 0, which throws, or until the token is seen as cancelled after a
    /// read, which returns normally.
    /// </summary>
    public void ReceiveFrames(CancellationToken token)
    {
        // Stays 0 until the first packet on a subscribed channel arrives. It is later patched into
        // the keep-alive packet.
        uint remoteSsrc = 0;

		var now = DateTime.Now;
		// The local SSRC is a fixed base plus the current second, so it differs by 0–59 between
		// runs.
		uint ssrc = 3260665600u + (uint)now.Second;
		// Interleaved header for the RTCP keep-alive: '$', channel 1 and a big-endian length of
		// 0x34 = 52 bytes.
		byte[] rtcpPacket = new byte[] { 36, 1, 0, 0x34 };
		byte[] receiverReport = RtcpReceiverReport2.BuildReceiverReport( remoteSsrc, ssrc, 0, 0, 0, 0, 0, 0 );

		byte[] sourceDescription = RtcpSourceDescription.BuildSourceDescription( remoteSsrc, 1, 10, Dns.GetHostName() );

		rtcpPacket = ((IEnumerable<byte>)ByteArrayJoiner.Concat2( rtcpPacket, receiverReport )).ToArray();
		rtcpPacket = ((IEnumerable<byte>)ByteArrayJoiner.Concat2( rtcpPacket, sourceDescription )).ToArray();

		int position = 0;
		bool hasChannel, isOpen = true;
		ushort sequenceNumber = 0, previousSequenceNumber = 0;
		uint lastTimestamp = 0;
		int? keepAliveTimer = null;
        byte[] buffer = new byte[0x32000];
		int bytesRead;
        while ( (bytesRead = ConnectionStream.Read(buffer, 0, ReadChunkSize)) > 0 )
		{
			// Cancellation is checked only after Read returns, so a Read that blocks delays
			// stopping.
			if (token.IsCancellationRequested)
                break;
			position = 0;

			while (position < bytesRead)
			{
				// Guarantees 4 header bytes. For example, with bytesRead 100 and position 98, the
				// 2 leftover bytes move to index 0 and up to ReadChunkSize - 2 bytes are read
				// after them.
				while (bytesRead - position < 4)
				{
					int remaining = bytesRead - position;
					Buffer.BlockCopy( buffer, position, buffer, 0, remaining );
					position = 0;
					bytesRead = remaining;
					int read = ConnectionStream.Read( buffer, bytesRead, ReadChunkSize - bytesRead );
					if (read <= 0)
						throw new System.Exception( "Ошибка чтения из сокета 1" );

					bytesRead += read;
				}

				// '$' marks an interleaved frame.
				if ( buffer[ position ] == 36 )
				{
					position++;
					byte channel = buffer[position];
					// Set true if any subscription uses this channel, whatever the payload type.
					hasChannel = false;
					foreach (var subscription in Subscriptions)
					{
						if (subscription.Channel == channel)
						{
							hasChannel = true;
							break;
						}
					}
					// Example: bytes 05 DC give a length of 1500.
					int packetLength = (buffer[position + 1] << 8) | buffer[position + 2];
					position += 3;

					// Keeps reading until the whole body is buffered, compacting the buffer the
					// same way as for the header.
					while (bytesRead - position < packetLength)
					{
						int remaining = bytesRead - position;
						Buffer.BlockCopy( buffer, position, buffer, 0, remaining );
						position = 0;
						bytesRead = remaining;
						int read = ConnectionStream.Read( buffer, bytesRead, ReadChunkSize - bytesRead );
						if (read <= 0)
							throw new System.Exception( "Ошибка чтения из сокета 2" );

						bytesRead += read;
					}

					// Packets on unsubscribed channels are not parsed; the line that advances
					// position past the body skips them.
					if (hasChannel)
					{
						RtpPacket5 packet = new RtpPacket5( buffer, position, packetLength );
						remoteSsrc = packet.Ssrc;

						if ( session.HasVideo )
						{
							// Marker synthesis: the first video packet with a new timestamp gets
							// Marker set. Example: timestamps 9000, 9000, 12600 mark the third
							// packet. A timestamp of 0 counts as not yet set.
							if ( lastTimestamp == 0 ) // первый запуск
								lastTimestamp = packet.Timestamp;
							else if( lastTimestamp != packet.Timestamp && session.VideoPayloadType == packet.PayloadType )
							{
								packet.Marker = true;
								lastTimestamp = packet.Timestamp;
							}
						}

						// A subscription matches when its Channel equals the packet channel and
						// its Capacity equals the packet's payload type.
						bool isSubscribed = false;
						foreach (var subscription in Subscriptions)
						{
							if ( subscription.Channel == channel &&
								subscription.Capacity == packet.PayloadType )
							{
								isSubscribed = true;
								break;
							}
						}

						if (isSubscribed)
						{
							sequenceNumber = packet.SequenceNumber;

							foreach (var subscription in Subscriptions)
							{
								if (subscription.Channel == channel && subscription.Capacity == packet.PayloadType)
								{
									previousSequenceNumber = subscription.Id;
									isOpen = subscription.IsOpen;
									break;
								}
							}

							// The ushort cast handles wrap-around: a previous Id of 65535 and a
							// current number of 0 give a difference of 1. Delivery also goes ahead
							// after any loss if the previous packet ended a frame (isOpen).
							if ( (ushort)(sequenceNumber - previousSequenceNumber) == 1 | isOpen )
							{
								foreach (var subscription in Subscriptions)
								{
									if (subscription.Channel == channel && subscription.Capacity == packet.PayloadType)
									{
										byte[] payload = null;
										if (subscription.Payload != null)
										{
											// The subscription's Payload is prefixed when the
											// subscription is inactive, or when it is active and
											// this packet starts a new frame.
											if ( (subscription.IsActive & isOpen) || !subscription.IsActive )
											{
												payload = new byte[packet.PayloadLength + subscription.Payload.Length];
												Buffer.BlockCopy( subscription.Payload, 0, payload, 0, subscription.Payload.Length );
												Buffer.BlockCopy( packet.RawData, packet.PayloadOffset, payload, subscription.Payload.Length, packet.PayloadLength );
											}
										}

										if (payload == null)
										{
											// Without a prefix, only the RTP payload bytes are
											// copied.
											payload = new byte[packet.PayloadLength];
											Buffer.BlockCopy( packet.RawData, packet.PayloadOffset, payload, 0, packet.PayloadLength );
										}

										if (payload != null && payload.Length > 0)
										{
											if (subscription.DataCallback != null)
												subscription.DataCallback( payload, packet.Marker );
										}

										if ( packet.HasExtension )
											subscription.ControlCallback( packet.ExtensionData );
										break;
									}

								}
							}
							else
							{
								// On a sequence gap in the middle of a frame, the data callback
								// receives null so the consumer can drop the partial frame.
								foreach (var subscription in Subscriptions)
								{
									if (subscription.Channel == channel && subscription.Capacity == packet.PayloadType)
									{
										if (subscription.DataCallback != null)
											subscription.DataCallback(null, packet.Marker);
										if ( packet.HasExtension )
											subscription.ControlCallback( packet.ExtensionData );
										break;
									}
								}
							}

							// Records this packet's number, and sets IsOpen only when the packet
							// carries the marker, so the next packet may begin a frame.
							foreach (var subscription in Subscriptions)
							{
								if (subscription.Channel == channel && subscription.Capacity == packet.PayloadType)
								{
									subscription.Id = sequenceNumber;
									subscription.IsOpen = false;

									if (!packet.Marker)
										break;

									subscription.IsOpen = true;
									break;
								}
							}
						}
					}

					// Advances past the body whether or not the packet was delivered.
					position += packetLength;
				}
				else if ( buffer[position] == 82 &&
					buffer[position + 1 ] == 84 &&
					buffer[position + 2 ] == 83 &&
					buffer[position + 3 ] == 80 )
				{
					// These four bytes are ASCII "RTSP", the start of a text reply; it is skipped
					// by jumping to the next '$' in the buffer.
					int nextPacketIndex = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, position, bytesRead - position);
					if ( nextPacketIndex != -1 )
						position = nextPacketIndex;
					else
					{
						bool found = false;
						while (true)
						{
							// No '$' was found in the buffered bytes, so all of them are dropped
							// and a fresh chunk is read into an empty buffer.
							int remaining = 0;
							Buffer.BlockCopy( buffer, position, buffer, 0, remaining );
							position = 0;
							bytesRead = remaining;
							int read = ConnectionStream.Read( buffer, bytesRead, ReadChunkSize - bytesRead );
							if (read <= 0)
								throw new Exception( "Ошибка чтения из сокета 4" );

							bytesRead += read;
							nextPacketIndex = ByteSearch.IndexOf2( buffer, new byte[] { 0x24 }, position, bytesRead - position );
							if (nextPacketIndex != -1)
							{
								position = nextPacketIndex;
								found = true;
								break;
							}
						}

						if (!found)
							throw new Exception("Ответ RTSP пришёл. Не найден следующий RTP-пакет.");
					}

				}
				else
				{
					// Any other byte means framing was lost; parsing resyncs on the next '$' in
					// the same way.
					int nextPacketIndex = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, position, bytesRead - position);
					if ( nextPacketIndex != -1 )
						position = nextPacketIndex;
					else
					{
						bool found = false;
						while (true)
						{
							int remaining = 0;
							Buffer.BlockCopy( buffer, position, buffer, 0, remaining );
							position = 0;
							bytesRead = remaining;
							int read = ConnectionStream.Read( buffer, bytesRead, ReadChunkSize - bytesRead );
							if (read <= 0)
								throw new Exception("Ошибка чтения из сокета 5");

							bytesRead += read;
							nextPacketIndex = ByteSearch.IndexOf2( buffer, new byte[] { 0x24 }, position, bytesRead - position );
							if (nextPacketIndex != -1)
							{
								position = nextPacketIndex;
								found = true;
								break;
							}
						}

						if (!found)
							throw new Exception("Не найден следующий RTP-пакет.");
					}

				}
			}

			// The timeout is checked only after a whole read has been parsed, with SessionTimeout
			// converted from seconds to milliseconds.
			if ( session.IsStreamOpen && IntervalTimer.HasTimedOut( ref keepAliveTimer, (double)(session.SessionTimeout * 1000), false ) )
			{
				if ( session.AllowRetry )
				{
					// Patches remoteSsrc, which was 0 when the packet was built, into bytes 8–11
					// and 40–43 in big-endian order. Example: 0x11223344 gives 11 22 33 44.
					rtcpPacket[8] = (byte)(remoteSsrc >> 24);
					rtcpPacket[9] = (byte)((remoteSsrc & 0xFF0000u) >> 16);
					rtcpPacket[10] = (byte)((remoteSsrc & 0xFF00u) >> 8);
					rtcpPacket[11] = (byte)(remoteSsrc & 0xFFu);
					rtcpPacket[40] = (byte)(remoteSsrc >> 24);
					rtcpPacket[41] = (byte)((remoteSsrc & 0xFF0000u) >> 16);
					rtcpPacket[42] = (byte)((remoteSsrc & 0xFF00u) >> 8);
					rtcpPacket[43] = (byte)(remoteSsrc & 0xFFu);
					// With audio, the packet is sent as Base64 text; otherwise the raw bytes are
					// sent to OutputStream.
					byte[] encodedPacket = Encoding.UTF8.GetBytes( Convert.ToBase64String( rtcpPacket ) );
					try
					{
						if (ConnectionStream == null)
							return;

						if (session.HasAudio)
							OutputStream.Write( encodedPacket, 0, encodedPacket.Length );
						else
							OutputStream.Write( rtcpPacket, 0, rtcpPacket.Length );
					}
					catch (Exception ex)
					{
						// Send failures are only logged, so reading continues.
						Logger.WriteExceptionInfo( ex, "Ошибка при посылки данных камере по протоколу RTCP: \n" );
					}
				}
				else
				{
					// CSeq comes from session.AudioChannelCount, which is incremented on each
					// send. The request is written to ConnectionStream, not OutputStream.
					string request = string.Format( "GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
						session.ContentBase, session.AudioChannelCount++, session.SessionId, session.LastResponse );
					byte[] requestBytes = Encoding.ASCII.GetBytes( request );
					try
					{
						if (ConnectionStream == null)
							return;

						ConnectionStream.Write( requestBytes, 0, requestBytes.Length );
					}
					catch (Exception ex)
					{
						Logger.WriteExceptionInfo( ex, "Ошибка при посылки данных камере по протоколу RTCP: \n" );
					}
				}
			}
        }

		// Reached with bytesRead > 0 only after cancellation, which returns normally; an end of
		// stream throws.
		if ( bytesRead <= 0)
			throw new Exception( "Ошибка чтения из сокета 3" );
    }
}
