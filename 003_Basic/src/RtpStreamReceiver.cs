/*
 * Receives RTP over UDP in a polling loop. InitializeParameters must run first, because RunAsync
 * uses the parser and streams it stores. Each pass picks the video, metadata or audio socket pair,
 * sends RTCP reports and keep-alives once RTP has started, drains RTCP datagrams, passes RTSP
 * stream bytes to OnControlDataReceived, then reads one RTP datagram. Its payload goes to the
 * matching channel's Context callback. One buffer serves every read, so chunks given to callbacks
 * hold their bytes only until the next read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using Basic.Data;
using Basic.Protocols.RtspRtp.Rtp;

public class RtpStreamReceiver : RtspRtpStreamBase
{
	#region Private fields

	/// <summary>
	/// Also exposed as RtspStream. Each pass polls it and forwards whatever it holds to
	/// OnControlDataReceived.
	/// </summary>
	private NetworkStream _rtcpStream;

	#endregion

	/// <summary>
	/// Does nothing unless the settings are RtpParserSettings. The direct casts throw if a stream
	/// has another type. TransportStream gets the settings' InputStream, and InputStream gets
	/// RtcpStream.
	/// </summary>
	public override void InitializeParameters(ParserParameters parameters)
	{
		var castedParameters = parameters as RtpParserSettings;
		if (castedParameters != null)
		{
			SdpParser = castedParameters.RtpParser;
			IsSecure = SdpParser.IsSecure;
			TransportStream = (UdpClientStream)castedParameters.InputStream;
			InputStream = (UdpClientStream)castedParameters.RtcpStream;
			Packets = castedParameters.Channels;
			Authentication = castedParameters.Authentication;
			_rtcpStream = (NetworkStream)castedParameters.RtpStream;
			RtspStream = _rtcpStream;
			AudioDataStream = (UdpClientStream)castedParameters.OutputStream;
			AudioControlStream = (UdpClientStream)castedParameters.InputStream2;
			MetadataDataStream = (UdpClientStream)castedParameters.PayloadStream;
			MetadataControlStream = (UdpClientStream)castedParameters.HeaderStream;
			IsInitialized = castedParameters.IsEnabled;
		}
	}

	/// <summary>
	/// Blocks until cancellation, until IsActive becomes true, until an RTCP BYE arrives, or until
	/// a read returns no data (which throws).
	/// </summary>
	public override void RunAsync(CancellationToken token)
	{
		// These two counters cap their log messages at 10 each: udpTracesCount for bad extension
		// sizes, tcpTracesCount for sequence breaks.
		int udpTracesCount = 0;
		int tcpTracesCount = 0;

		int maxTimeShift = SdpParser.VideoBitrate == 0 ? 500 : SdpParser.VideoBitrate;
		// Five percent of the bitrate in bytes. With VideoBitrate 0 the fallback is 500, giving
		// 0.05 * 500 * 1024 / 8 = 3200.
		_testTrafficThreshold = (0.05 * maxTimeShift * 1024) / 8;
		RtcpDelay = 2500;
		// Integer division: TimeoutSeconds 60 gives 30000 ms, 5 gives 2000 ms, and 1 gives 0.
		KeepAliveDelay = SdpParser.TimeoutSeconds / 2 * 1000;
		RtcpEnabled = !SdpParser.HasMetadata;

		Stream dataStream = InputStream;
		Stream dataEndPoint = TransportStream;

		byte[] buffer = new byte[BufferSize];
		RtspRtpHeader rtpContentInfo = new RtspRtpHeader();
		var payloadChunk = new ByteDataChunk(buffer, 0, 0);
		var extensionChunk = new ByteDataChunk(buffer, 0, 0);

		while (!token.IsCancellationRequested && !IsActive)
		{
			bool audioDataAvailable = AudioDataStream?.DataAvailable ?? false;
			bool metadataDataAvailable = MetadataDataStream?.DataAvailable ?? false;
			bool extraDataAvailable = audioDataAvailable | metadataDataAvailable;

			// The video pair wins whenever it has data or neither extra socket does. Otherwise
			// metadata is tried before audio, each only if a channel of that type exists. If
			// neither applies, the previous pass's pair is kept.
			if (((UdpClientStream)TransportStream).DataAvailable || !extraDataAvailable)
			{
				dataStream = InputStream;
				dataEndPoint = TransportStream;
			}
			else
			{
				if (metadataDataAvailable && Packets.Any(ch => ch.ChannelType == RtpChannelType.Metadata))
				{
					dataStream = MetadataControlStream;
					dataEndPoint = MetadataDataStream;
				}
				else if (audioDataAvailable && Packets.Any(ch => ch.ChannelType == RtpChannelType.Audio))
				{
					dataStream = AudioControlStream;
					dataEndPoint = AudioDataStream;
				}
			}

			if (SdpParser.IsRtpStarted)
			{
				SendRtcpReports(dataStream);
				SendKeepAlive();
			}

			// Drains every pending RTCP datagram. One datagram can hold several packets, so each
			// is read until the datagram's end.
			while (((UdpClientStream)dataStream).DataAvailable)
			{
				int packetLength = dataStream.Read(buffer, 0, buffer.Length);

				try
				{
					var ms = new MemoryStream(buffer, 0, packetLength);
					while (ms.Position < ms.Length)
					{
						RtcpPacket packet = RtcpPacket.ReadPacket(ms);
						var rtcpPacket = packet as StreamSummaryBlock;
						if (rtcpPacket != null)
						{
							// Sender reports match statistics by SSRC, because the dictionary
							// itself is keyed by local port.
							var sourceStatistics = Statistics.Values.FirstOrDefault(item => item.Ssrc == rtcpPacket.SourceSsrc);

							if (sourceStatistics != null)
							{
								sourceStatistics.UpdateSenderReport(rtcpPacket.NtpSeconds, rtcpPacket.NtpFraction, rtcpPacket.RtpTimestamp);
							}
						}
						else if (packet is ByeBlock)
						{
							var rtcpByePacket = (ByeBlock)packet;
							LogFacade.LogErrorMessage("Камера завершает соединение согласно RTCP. Причина: \n" + rtcpByePacket.Reason);
							// A BYE ends RunAsync normally, without an exception.
							return;
						}
					}
				}
				catch (Exception exc)
				{
					// A parse error drops the rest of that datagram; the next datagram is still
					// read.
					LogFacade.LogDebugException(exc, @"Ошибка при парсинге RTCP");
				}
			}

			while (_rtcpStream.DataAvailable)
			{
				int controlLength = _rtcpStream.Read(buffer, 0, buffer.Length);
				// Take copies the bytes, so the handler keeps its own array after the buffer is
				// reused.
				OnControlDataReceived(buffer.Take(controlLength).ToArray());
			}

			// One RTP datagram per pass.
			int payloadLength = dataEndPoint.Read(buffer, 0, buffer.Length);
			if (payloadLength <= 0)
				throw new EndOfStreamException("Достигнут конец потока при получении данных по RTP");

			int rtpContentOffset = 0;

			// at least the header will be present
			rtpContentInfo.Parse(buffer, rtpContentOffset, RtspRtpHeader.DefaultPacketSize);

			// A datagram that is not version 2, or is shorter than its header, is skipped without
			// a log.
			if (rtpContentInfo.Version == 2 && payloadLength >= rtpContentInfo.HeaderLength)
			{
				rtpContentOffset += rtpContentInfo.HeaderLength;
				// Channels and statistics are identified by the data socket's local port. A
				// statistics entry is created on the first packet, carrying that packet's SSRC.
				int channelId = ((UdpClientStream)dataEndPoint).LocalPort;

				RtpSourceStatistics statistics;
				if (!Statistics.ContainsKey(channelId))
				{
					statistics = new RtpSourceStatistics(rtpContentInfo.Ssrc);
					Statistics.Add(channelId, statistics);
				}
				else
				{
					statistics = Statistics[channelId];
				}

				int clockRate;
				// For a payload type missing from the map, clockRate stays 0. Statistics are then
				// not updated, ReceiveTicks is not advanced, and the time passed to Context is 0.
				if (SdpParser.PayloadClockRates.TryGetValue(rtpContentInfo.PayloadType, out clockRate))
				{
					statistics.ProcessPacket(rtpContentInfo.SequenceNumber, rtpContentInfo.Timestamp, clockRate, true);
				}

				foreach (var queue in Packets)
				{
					if (queue.Ssrc == channelId)
					{
						bool isContainsPT = false;
						// isContainsPT is set only on the first packet seen for a payload type on
						// this channel.
						if (queue.LastSequenceNumbers.ContainsKey(rtpContentInfo.PayloadType))
						{
							if (IsSequenceUnique(rtpContentInfo, queue))
							{
								if (queue.PayloadType == rtpContentInfo.PayloadType && queue.Context != null)
								{
									// When IsSequenceUnique reports true, the channel's Context
									// gets a null chunk. OnStateChanged runs only while the log
									// cap is unused.
									queue.Context(null, false, 0d);
								}

								if (tcpTracesCount < 10)
								{
									LogFacade.LogErrorMessage(string.Format("Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}", rtpContentInfo.PayloadType,
									queue.LastSequenceNumbers[rtpContentInfo.PayloadType], rtpContentInfo.SequenceNumber));
									OnStateChanged();
									tcpTracesCount++;
								}
							}

							queue.LastSequenceNumbers[rtpContentInfo.PayloadType] = rtpContentInfo.SequenceNumber;
						}
						else
						{
							isContainsPT = true;
							queue.LastSequenceNumbers.Add(rtpContentInfo.PayloadType, rtpContentInfo.SequenceNumber);
						}

						if (queue.PayloadType == rtpContentInfo.PayloadType)
						{
							int rtpHeaderExtensionSize = 0;
							int rtpHeaderExtensionSizeTotal = 0;

							if (rtpContentInfo.Extension)
							{
								// The extension's 16-bit length counts 32-bit words and sits at
								// bytes 2–3 after the fixed header. For example, 0x00 0x03 gives
								// 12 bytes, plus the 4-byte extension header makes 16.
								rtpHeaderExtensionSizeTotal = (((buffer[rtpContentOffset + 2] << 8) | buffer[rtpContentOffset + 3]) * 4);

								if(rtpHeaderExtensionSizeTotal < 0)
								{
									if(udpTracesCount >= 10)
										continue;

									LogFacade.LogErrorMessage(string.Format("Отрицательный размер расширенного заголовка в RTP {0}", rtpHeaderExtensionSizeTotal));
									udpTracesCount++;
									continue;
								}

								rtpHeaderExtensionSize = rtpHeaderExtensionSizeTotal + 4;
								extensionChunk.BeginOffset = rtpContentOffset;
								extensionChunk.Length = rtpHeaderExtensionSize;
							}

							int dataLength = payloadLength - rtpContentInfo.HeaderLength - rtpHeaderExtensionSize;

							if (rtpContentInfo.Padding)
							{
								// The padding count is the datagram's last byte. The index reduces
								// to HeaderLength + ext + (payloadLength - HeaderLength - ext) - 1
								// = payloadLength - 1.
								dataLength -= buffer[rtpContentOffset + rtpHeaderExtensionSize + dataLength - 1];
							}

							if(dataLength <= 0)
							{
								LogFacade.LogErrorMessage("Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
							}
							else
							{
								if (queue.Payload != null)
								{
									// By operator precedence, the prefix is added to every packet
									// when Marker is false. When Marker is true, it is added only
									// to the first packet of the payload type.
									if (queue.Marker && isContainsPT || !queue.Marker)
									{
										// The prefix is written into the buffer just before the
										// payload, over the trailing header bytes. It must fit
										// within the header and extension, or BlockCopy throws on
										// a negative offset.
										int prefixOffset = rtpContentOffset + rtpHeaderExtensionSize - queue.Payload.Length;
										Buffer.BlockCopy(queue.Payload, 0, buffer, prefixOffset, queue.Payload.Length);
										payloadChunk.BeginOffset = prefixOffset;
										payloadChunk.Length = dataLength + queue.Payload.Length;
									}
									else
									{
										payloadChunk.BeginOffset = rtpContentOffset + rtpHeaderExtensionSize;
										payloadChunk.Length = dataLength;
									}
								}
								else
								{
									payloadChunk.BeginOffset = rtpContentOffset + rtpHeaderExtensionSize;
									payloadChunk.Length = dataLength;
								}

								// The extension chunk is delivered before the payload.
								if (rtpHeaderExtensionSizeTotal != 0 && queue.ChunkHandler != null)
									queue.ChunkHandler(extensionChunk);

								if (queue.Context == null)
									break;

								// ReceiveTicks sums timestamp deltas between marker packets. At
								// 90000 Hz, 3000 ticks reach Context as 3000 * 1000 / 90000 ≈ 33.3
								// ms.
								if (rtpContentInfo.Marker && clockRate != 0)
								{
									if (queue.LastTimestamp.HasValue)
										queue.ReceiveTicks += rtpContentInfo.Timestamp - queue.LastTimestamp.Value;

									queue.LastTimestamp = rtpContentInfo.Timestamp;
								}

								queue.Context(payloadChunk, rtpContentInfo.Marker, clockRate != 0 ? (double)(queue.ReceiveTicks * 1000L) / clockRate : 0d);

								if (IsInitialized)
									logger.RegisterEvent(DateTime.UtcNow);

								// Only the first matching channel receives the packet.
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Hook for bytes arriving on the RTSP stream; the default ignores them.
	/// </summary>
	protected virtual void OnControlDataReceived(byte[] buffer)
	{
	}

	/// <summary>
	/// No payload is built for this receiver.
	/// </summary>
	protected override byte[] BuildPayload(RtpChannelDescription queue)
	{
		return null;
	}
}
