/*
 * Receives RTP over an interleaved TCP transport and delivers payload chunks to subscriptions.
 * InitializeParameters must run first to supply the session, streams, subscriptions and control
 * connection. Each pass of ReceiveLoop optionally sends keep-alives and RTCP reports, parses
 * pending RTCP, discards control-connection data and reads one RTP packet. It then updates
 * per-channel reception stats and hands the payload to the first subscription on that channel
 * whose payload type matches. The loop returns on an RTCP goodbye and throws when the RTP read
 * yields no bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

internal class RtpFrameReader : RtspRtpParserBase
{
	public override void InitializeParameters(ParserParameters parameters)
	{
		// Parameters of any other type are ignored, and the fields keep their previous values.
		var rtpParameters = parameters as RtpParserParameters;

		if (rtpParameters != null)
		{
			Session = rtpParameters.Session;
			ForceTcp = Session._innerRtpParameters;
			RtpStream = (InterleavedStream)rtpParameters.RtpStream;
			Transport = (InterleavedStream)rtpParameters.Transport;
			Packets = rtpParameters.Packets;
			Authentication = rtpParameters.Authentication;
			ControlStream = (NetworkStream)rtpParameters.ControlStream;
		}
	}

	public override void ReceiveLoop()
	{
		var sequenceWarnings = 0;
		var extensionWarnings = 0;

		// A session buffer size of 0 falls back to 500.
		var bufferSize = (Session.NetworkBufferSize == 0 ? 500 : Session.NetworkBufferSize);

		// With the default 500: 0.05 * 500 * 1024 / 8 = 3200.
		AverageBitrate = 0.05 * bufferSize * 1024 / 8;

		DataReceiveTimeoutMs = 2500;

		// The integer halving happens before the multiplication, so a Timeout of 60 gives 30000 ms
		// and a Timeout of 1 gives 0.
		KeepAliveIntervalMs = Session.Timeout / 2 * 1000;

		RtcpEnabled = Session.RtcpEnabled;

		// One buffer serves the RTCP, control and RTP reads, and both chunks point into it, so
		// chunk contents hold only until the next read.
		var buffer = new byte[MaxBufferSize];

		var rtp = new RtpHeader();

		var payloadChunk = new ByteDataChunk(buffer, 0, 0);
		var extensionChunk = new ByteDataChunk(buffer, 0, 0);

		while (!IsRunning)
		{
			if (Session.KeepAlive)
			{
				SendRtcpReports();

				CheckTcpKeepAlive();
			}

			//Один RTCP пакет может содержать несколько SR+SDES комбинаций
			while (((InterleavedStream)Transport).HasRtcpData)
			{
				// Each read is parsed as one compound RTCP block, and the inner loop takes packets
				// until the memory stream is used up.
				var read = Transport.Read(buffer, 0, buffer.Length);

				try
				{
					var ms = new MemoryStream(buffer, 0, read);

					while (ms.Position < ms.Length)
					{
						var packet = RtcpPacketParser.FromStream(ms);

						var report = packet as RtcpReport;

						if (report != null)
						{
							// Reports are matched to stats by SSRC rather than by channel, and a
							// report with an unknown SSRC is dropped.
							var item = _connectItems.Values.FirstOrDefault(x => x.Ssrc == report.Ssrc);

							if (item != null)
								item.UpdateRtcpTimestamps(report.Timestamp, report.NptTimestamp, report.RtpTimestamp);
						}
						else if (packet is GoodbyeRtcp)
						{
							ErrorLogger.WriteLine("Камера завершает соединение согласно RTCP");
							return;
						}
					}
				}
				catch (Exception ex)
				{
					// A parse error drops the rest of this read, but the receive loop continues.
					ErrorLogger.WriteException(ex, "Ошибка при парсинге RTCP");
				}
			}

			if (ControlStream.DataAvailable)
			{
				while (ControlStream.DataAvailable)
				{
					// Control-connection bytes are read into the shared buffer and not used.
					ControlStream.Read(buffer, 0, buffer.Length);
				}
			}

			// Parsing starts at offset 0, so each read is expected to return exactly one RTP
			// packet.
			var readBytes = RtpStream.Read(buffer, 0, buffer.Length);

			if (readBytes <= 0)
			{
				throw new EndOfStreamException("Достигнут конец потока при получении данных по RTP");
			}

			var offset = 0;

			rtp.Parse(buffer, offset, RtpHeader.DefaultPayloadSize);

			// A packet that is not version 2 or is shorter than its own header is skipped without
			// logging.
			if (rtp.Version == 2 && readBytes >= rtp.HeaderLength)
			{
				offset += rtp.HeaderLength;

				var ch = ((InterleavedStream)RtpStream).Channel;

				ReceptionStats connectItem;

				// The first packet seen on a channel fixes the SSRC of that channel's stats entry.
				if (!_connectItems.ContainsKey(ch))
				{
					connectItem = new ReceptionStats(rtp.Ssrc);

					_connectItems.Add(ch, connectItem);
				}
				else
				{
					connectItem = _connectItems[ch];
				}

				int clockRate;

				// Stats are updated only for payload types found in Session.Sources, which
				// supplies the clock rate. Otherwise clockRate stays 0, and marker packets then do
				// not advance the timestamp.
				if (Session.Sources.TryGetValue((int) rtp.PayloadType, out clockRate))
				{
					connectItem.LiveItems(rtp.SequenceNumber, rtp.Timestamp, clockRate, true);
				}

				foreach (var subscription in Packets)
				{
					if (subscription.Channel == ch)
					{
						var added = false;

						// PayloadMap keeps the last sequence number per payload type, and added is
						// true only for the first packet of a type on this subscription.
						if (subscription.PayloadMap.ContainsKey((int) rtp.PayloadType))
						{
							// When IsInOrder returns true, a matching subscription gets a null
							// chunk. The first 10 such cases are also logged, and each of them
							// calls OnStopped.
							if (IsInOrder(rtp, subscription))
							{
								if (subscription.PayloadType == rtp.PayloadType)
								{
									subscription.ChunkCallback(null, false, 0d);
								}

								if (sequenceWarnings < 10)
								{
									ErrorLogger.WriteLine(string.Format("Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}", rtp.PayloadType, subscription.PayloadMap[(int) rtp.PayloadType], rtp.SequenceNumber));
									OnStopped();
									sequenceWarnings++;
								}
							}

							subscription.PayloadMap[((int) rtp.PayloadType)] = (int) rtp.SequenceNumber;
						}
						else
						{
							added = true;

							subscription.PayloadMap.Add((int) rtp.PayloadType, (int) rtp.SequenceNumber);
						}

						if (subscription.PayloadType == rtp.PayloadType)
						{

							var padsize = 0;

							var xsize = 0;

							if (rtp.Extension)
							{
								// The extension length is the big-endian 16-bit word count at
								// bytes 2 and 3; bytes 0x00 0x03 give 12 bytes, and padsize adds
								// the 4-byte extension header to make 16.
								xsize = buffer[offset + 2] << 8 | buffer[offset + 3];

								xsize *= 4;

								if (xsize < 0)
								{
									// continue goes on to the next subscription without delivering
									// this packet.
									if (extensionWarnings >= 10)
										continue;

									ErrorLogger.WriteLine(string.Format("Отрицательный размер расширенного заголовка в RTP {0}", xsize));

									extensionWarnings++;
									continue;
								}

								padsize = xsize + 4;

								extensionChunk.BeginOffset = offset;
								extensionChunk.Length = padsize;
							}

							// For example, 1200 bytes read with a 12-byte header and a 16-byte
							// extension give 1172 payload bytes.
							var payloadSize = readBytes - rtp.HeaderLength - padsize;

							if (rtp.Padding)
							{
								// The last byte of the packet holds the padding count, which is
								// subtracted from the payload size.
								payloadSize -= buffer[offset + padsize + payloadSize - 1];
							}

							if (payloadSize <= 0)
							{
								ErrorLogger.WriteLine("Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
								// continue moves to the next subscription, so a later one on the
								// same channel still sees this packet.
								continue;
							}

							if (subscription.Payload != null)
							{
								// The prefix is added to every packet, or only to a type's first
								// packet when IsStartOfFrame is set.
								if ((subscription.IsStartOfFrame && added) | !subscription.IsStartOfFrame)
								{
									// The prefix overwrites the bytes just before the payload so
									// the chunk stays in one buffer; a 4-byte prefix before a
									// payload at 28 starts at 24. The prefix must be no longer
									// than the bytes that precede the payload.
									var begin = offset + padsize - subscription.Payload.Length;

									Buffer.BlockCopy(subscription.Payload, 0, buffer, begin, subscription.Payload.Length);

									payloadChunk.BeginOffset = begin;
									payloadChunk.Length = payloadSize + subscription.Payload.Length;
								}
								else
								{
									payloadChunk.BeginOffset = offset + padsize;
									payloadChunk.Length = payloadSize;
								}
							}
							else
							{
								payloadChunk.BeginOffset = offset + padsize;
								payloadChunk.Length = payloadSize;
							}

							// The extension chunk is passed on only when the extension length is
							// nonzero.
							if (xsize != 0 && subscription.ChunkDoneCallback != null)
							{
								subscription.ChunkDoneCallback(extensionChunk);
							}

							// Without a ChunkCallback the packet is dropped, and no other
							// subscription is tried.
							if (subscription.ChunkCallback == null)
								break;

							// On marker packets, CaptureTime grows by the RTP timestamp delta;
							// timestamps 90000 then 93600 add 3600.
							if (rtp.Marker && clockRate != 0)
							{
								if (subscription.Timestamp != null)
								{
									subscription.CaptureTime += rtp.Timestamp - subscription.Timestamp.Value;
								}

								subscription.Timestamp = rtp.Timestamp;
							}

							// Converts clock ticks to milliseconds, so 3600 ticks at 90000 Hz give
							// 40 ms.
							subscription.ChunkCallback(payloadChunk, rtp.Marker, subscription.CaptureTime * 1000L / (double) clockRate);

							// Only the first matching subscription on the channel receives the
							// payload.
							break;
						}
					}
				}
			}
		}
	}

	protected override byte[] BuildPacketPayload(RtpSubscription subscription)
	{
		return null;
	}
}
