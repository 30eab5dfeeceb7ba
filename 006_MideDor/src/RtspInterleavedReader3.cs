/*
 * Reads an RTSP-over-TCP interleaved stream, splits it into packets that start with the 0x24 byte,
 * and passes RTP payloads to per-channel callbacks, while at intervals writing an RTCP packet on a
 * second stream. The read loop fills a buffer from socketStream and moves unread bytes to the
 * front whenever a header or packet body is incomplete. Each framed packet whose channel byte
 * matches an entry in rtpChannelsIds is parsed as RtpPacket7. Sequence number and marker state
 * live in those list entries, which are updated in place. Text starting with RTSP, and any other
 * bytes before the next 0x24, are logged and skipped.
 */
using OutgoingPacket3 = OutgoingPacket;
using RtpPacket7 = RtpPacket13;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;



    /// <summary>
    /// One instance is bound to the streams and channel list passed in; ReadInterleavedStream runs
    /// its loop on the calling thread until the stream ends, cancellation is seen or an error is
    /// thrown.
    /// </summary>
    public class RtspInterleavedReader3
    {        
        /// <summary>
        /// Every Read is capped at this length, so compaction keeps all buffered data within the
        /// first BufferLength bytes even though the buffer is allocated larger.
        /// </summary>
        private const int BufferLength = 102400; 

        private Stream socketStream;        
        /// <summary>
        /// Only written to, for RTCP packets; all incoming data comes from socketStream.
        /// </summary>
        private Stream SocketStreamForSendRTCP_RR;

        /// <summary>
        /// An entry matches a packet when its PayloadType equals the interleaved channel byte and
        /// its Timestamp equals the RTP header's PayloadType; the reader rewrites SequenceNumber
        /// and IsEnabled on the first matching entry after each handled packet.
        /// </summary>
        private List<OutgoingPacket3> rtpChannelsIds;
        /// <summary>
        /// Its IsInitialized, SessionTimeout and HasSupport values decide when RTCP is sent and
        /// whether it is sent as Base64 text.
        /// </summary>
        private RtspParserBase3 rtpChannelKeepAliver;

        public RtspInterleavedReader3(
			    Stream socketStream, Stream socketStreamForSendRTCP_RR,
			    List<OutgoingPacket3> rtpChannelsIds,
				RtspParserBase3 rtpChannelKeepAliver)
        {
            this.socketStream = socketStream;
            this.SocketStreamForSendRTCP_RR = socketStreamForSendRTCP_RR;
			this.rtpChannelsIds = rtpChannelsIds;
			this.rtpChannelKeepAliver = rtpChannelKeepAliver;
        }


        /// <summary>
        /// Returns normally only when cancellation is noticed after a read that returned data; end
        /// of stream or a failed refill inside packet parsing throws instead.
        /// </summary>
        public void ReadInterleavedStream(CancellationToken token)
        {
			uint packNumber = 0;

			// The SSRC is a constant plus the current second (0 to 59), so at second 7 it is the
			// constant plus 7; unchecked lets the constant, which exceeds int.MaxValue, be cast to
			// int.
			uint RTCP_SSRC = (uint)(unchecked((int)0xC259CF00) + DateTime.Now.Second);
            //RTCP SR
			// HEADER
			byte[] RTCP_pack_Header = new byte[] { 0x24, 0x01, 0x00, 0x34 };

            //SR body
            byte[] RTCP_SR_Body = ReceiverReport2.BuildReceiverReport(packNumber, RTCP_SSRC, 0, 0, 0, 0, 0, 0);

            //DESCRIPTION BODY
            byte[] RTCP_DESCRIPTION_Body = SourceDescription.BuildSourceDescription(packNumber, 1, 10, Dns.GetHostName());

            //BIG RTCP PACKET
            RTCP_pack_Header = ByteArrayJoiner.Concat2(RTCP_pack_Header, RTCP_SR_Body).ToArray();
			// The combined packet is built once, as the 4-byte interleaved header followed by the
			// receiver report and source description; later only bytes 8–11 and 40–43 are
			// overwritten.
			RTCP_pack_Header = ByteArrayJoiner.Concat2(RTCP_pack_Header, RTCP_DESCRIPTION_Body).ToArray();

			// Переменные для распарсивания пакета
			int? countMilliseconds = null;
			// Length of the current interleaved packet body, taken from the two bytes after the
			// channel byte.
			int packetSize = 0;
			int currentIndex = 0;  
			// Reloaded from the matching channel entry for every packet, so it holds no state of
			// its own between packets.
			ushort lastSequenceNumber = 0;
			byte[] buffer = new byte[204800];			// данные полученные с сервера
			ushort newSequenceNumber = 0;
            



            int bytesCount;
			// Read runs before the cancellation check, so a cancel request is noticed only after
			// the next read returns data; a read of zero ends the loop.
			while ((bytesCount = socketStream.Read(buffer, 0, BufferLength)) > 0 && !token.IsCancellationRequested)
			{
				currentIndex = 0;
				while (currentIndex < bytesCount)
				{
					// Сдвиг, если дошли до конца буфера.
					while (bytesCount - currentIndex < 4)
					{
						// If 2 bytes remain at offset 102398, they are moved to offsets 0–1 and up
						// to 102398 more bytes are read after them, so a header is never split
						// across the buffer end.
						int leftCountData = bytesCount - currentIndex;
						Buffer.BlockCopy(buffer, currentIndex, buffer, 0, leftCountData);
						currentIndex = 0;
						bytesCount = leftCountData;

						int addCount = socketStream.Read(buffer, bytesCount, BufferLength - bytesCount);
						// End of stream in the middle of a frame header is an error, not a normal
						// end.
						if (addCount <= 0) throw new Exception("Ошибка чтения из сокета 1");
						bytesCount += addCount;
					}

					// Если перед нами RTP-пакет
					if (buffer[currentIndex] == 0x24)
					{
						currentIndex++;
						byte rtpGroup = (byte)buffer[currentIndex];
						// Set when any entry uses this channel byte; otherwise the body is still
						// fully buffered and then skipped.
						bool channelCountain = false;
						foreach (OutgoingPacket3 rtp_ch in rtpChannelsIds){
							if(rtp_ch.PayloadType == rtpGroup){
								channelCountain = true;
								break;
							}
						}
						// The length is big-endian: bytes 0x01 and 0x2C give 300.
						packetSize = (buffer[currentIndex + 1] << 8) | buffer[currentIndex + 2];
						currentIndex += 3;

						// Необходимо получить все данные пакета

						while (bytesCount - currentIndex < packetSize)
						{
							// Сдвиг, если дошли до конца буфера.
							int leftCountData = (bytesCount - currentIndex);
							// Same compaction as for the header, repeated until the whole body is
							// in the buffer.
							Buffer.BlockCopy(buffer, currentIndex, buffer, 0, bytesCount - currentIndex);
							currentIndex = 0;
							bytesCount = leftCountData;

							int addCount = socketStream.Read(buffer, bytesCount, BufferLength - bytesCount);
							if (addCount <= 0) throw new Exception("Ошибка чтения из сокета 2");
							bytesCount += addCount;
						}

						if(channelCountain){						
							RtpPacket7 rtpHeader = new RtpPacket7(buffer, currentIndex, packetSize);

							// packNumber keeps the SynchronizationSource of the last parsed packet
							// and is later written into the outgoing RTCP packet.
							packNumber = rtpHeader.SynchronizationSource;

							// Проверяем, нужно ли возвратить потоку данные.
							bool requestStream = false;
							foreach(OutgoingPacket3 rtp_ch in rtpChannelsIds){
								// A packet on a known channel whose RTP PayloadType matches no
								// entry's Timestamp is skipped without any callback or state
								// update.
								if(rtp_ch.PayloadType == rtpGroup && rtp_ch.Timestamp == rtpHeader.PayloadType){
									requestStream = true;
									break;
								}
							}
							if(requestStream)
							{								
								newSequenceNumber = rtpHeader.SequenceNumber;

								bool rtp_sequence_skip = false;
								foreach(OutgoingPacket3 rtp_ch in rtpChannelsIds){
									if(rtp_ch.PayloadType == rtpGroup && rtp_ch.Timestamp == rtpHeader.PayloadType){
										lastSequenceNumber = rtp_ch.SequenceNumber;
										// IsEnabled is true only if the previous packet on this
										// entry had the marker bit, so the packet right after a
										// marker is accepted whatever its sequence number.
										rtp_sequence_skip = rtp_ch.IsEnabled;
										break;
									}
								}
								// The difference wraps in ushort: last 65535 and new 0 give 1 and
								// count as consecutive, while a repeat (0) or a gap (2 or more)
								// goes to the empty-data branch.
								if((unchecked((ushort)(newSequenceNumber - lastSequenceNumber)) == (ushort)1 ) || rtp_sequence_skip)
								{
									foreach(OutgoingPacket3 rtp_ch in rtpChannelsIds){
										if(rtp_ch.PayloadType == rtpGroup && rtp_ch.Timestamp == rtpHeader.PayloadType){											
											byte[] tmpDataStream = null;
											if(rtp_ch.Payload != null){												
												// Because & binds tighter than ||, the stored
												// Payload is prepended unless the entry's Marker is
												// set and the marker bypass is off; with Marker true
												// and no bypass only the new payload is sent.
												if(rtp_ch.Marker & rtp_sequence_skip || !(rtp_ch.Marker))
												{
													tmpDataStream = new byte[rtpHeader.PayloadLength + rtp_ch.Payload.Length];
													Buffer.BlockCopy(rtp_ch.Payload, 0, tmpDataStream, 0, rtp_ch.Payload.Length);
													Buffer.BlockCopy(rtpHeader.Data, rtpHeader.PayloadOffset, tmpDataStream, rtp_ch.Payload.Length, rtpHeader.PayloadLength);
												}else{														
													tmpDataStream = new byte[rtpHeader.PayloadLength];
													Buffer.BlockCopy(rtpHeader.Data, rtpHeader.PayloadOffset, tmpDataStream, 0, rtpHeader.PayloadLength);										
												}
											}
											else{
												tmpDataStream = new byte[rtpHeader.PayloadLength];
												Buffer.BlockCopy(rtpHeader.Data, rtpHeader.PayloadOffset, tmpDataStream, 0, rtpHeader.PayloadLength);
											}										
											// Empty payloads are not delivered, and a missing
											// OnPayloadSent handler drops the data silently.
											if(tmpDataStream != null && tmpDataStream.Length != 0 && rtp_ch.OnPayloadSent != null){
												rtp_ch.OnPayloadSent(tmpDataStream, rtpHeader.Marker);
											}
											if(rtpHeader.HasExtension)
											{
												// Header extension data is passed to OnComplete on
												// both the accepted and the gap path.
												rtp_ch.OnComplete(rtpHeader.ExtensionData);
											}
											break;
										}
									}
								}
								else
								{
									// если при получении данных был пропущен rtp-пакет, то испускаем пустые данные
									foreach(OutgoingPacket3 rtp_ch in rtpChannelsIds){
										if(rtp_ch.PayloadType == rtpGroup && rtp_ch.Timestamp == rtpHeader.PayloadType){
											if (rtp_ch.OnPayloadSent != null)
												rtp_ch.OnPayloadSent(null, rtpHeader.Marker);																					
											if(rtpHeader.HasExtension)
											{
												rtp_ch.OnComplete(rtpHeader.ExtensionData);
											}
											break;
										}
									}
								}

								foreach(OutgoingPacket3 rtp_ch in rtpChannelsIds){
									if(rtp_ch.PayloadType == rtpGroup && rtp_ch.Timestamp == rtpHeader.PayloadType)
									{
										// The update also runs after a gap, so the following
										// consecutive packet is accepted again.
										rtp_ch.SequenceNumber = newSequenceNumber;
										rtp_ch.IsEnabled = false;
										if(rtpHeader.Marker)
										{
											rtp_ch.IsEnabled = true;
										}
										break;
									}
								}
							}
						}
                        // Skips the body of every framed packet, whether or not it was delivered.
                        currentIndex += packetSize;
						
					}
                    else if(buffer[currentIndex] == 'R' && buffer[currentIndex+1] == 'T' && buffer[currentIndex+2] == 'S' && buffer[currentIndex+3] == 'P'){
                        // RTSP text is logged as an OPTIONS reply up to the next 0x24 already in
                        // the buffer.
                        int findBeginPacket = ByteSearch.IndexOf2(buffer, new byte[] {(byte)0x24}, currentIndex, bytesCount-currentIndex);
                        if(findBeginPacket != -1){
                            Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + System.Text.Encoding.UTF8.GetString(buffer, currentIndex, findBeginPacket - currentIndex));
                            currentIndex = findBeginPacket;
						}else{
						{
							bool end = false;
							// With no 0x24 buffered, data is compacted and more is read until one
							// appears; if the buffer fills first, an exception is thrown.
							while(bytesCount < BufferLength)
							{
								int leftCountData = bytesCount - currentIndex;
								Buffer.BlockCopy(buffer, currentIndex, buffer, 0, leftCountData);
								currentIndex = 0;
								bytesCount = leftCountData;

								int addCount = socketStream.Read(buffer, bytesCount, BufferLength - bytesCount);
								if (addCount <= 0) throw new Exception("Ошибка чтения из сокета 4");
								bytesCount += addCount;
                                
								int findBeginPacket1 = ByteSearch.IndexOf2(buffer, new byte[] {(byte)0x24}, currentIndex, bytesCount-currentIndex);
                        		if(findBeginPacket1 != -1){
									Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + System.Text.Encoding.UTF8.GetString(buffer, currentIndex, findBeginPacket1 - currentIndex));
                            		currentIndex = findBeginPacket1;	
									end = true;
									break;
								}
							}
							if(!end){
								throw new Exception("Не найден следующий RTP-пакет.");
							}        
                        }
						}
                    }
					else
					{
						// Any other leading byte triggers a resync on the next buffered 0x24; if
						// none is found, the stream is treated as corrupt and an exception is
						// thrown.
						int findBeginPacket = ByteSearch.IndexOf2(buffer, new byte[] {(byte)0x24}, currentIndex, bytesCount-currentIndex);
                        if(findBeginPacket != -1){
                            Logger.Log("Перед rtp-пакетом пришли данные." + Environment.NewLine + "Данные: " + System.Text.Encoding.UTF8.GetString(buffer, currentIndex, findBeginPacket - currentIndex));
                            currentIndex = findBeginPacket;
                        }else{
						{
							throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
						}
						}
					}
				}

				// Отправляем RTCP-пакет               
				if(rtpChannelKeepAliver.IsInitialized &&
					IntervalTimer.HasTimedOut(ref countMilliseconds, rtpChannelKeepAliver.SessionTimeout * 1000, false))
				{
					// The timer check runs once per outer read, after the whole buffer is parsed;
					// the current packNumber is written big-endian here and again at offsets
					// 40–43.
					RTCP_pack_Header[8] = (byte)((packNumber & 0xff000000) >> 24);
                    RTCP_pack_Header[9] = (byte)((packNumber & 0x00ff0000) >> 16);
                    RTCP_pack_Header[10] = (byte)((packNumber & 0x0000ff00) >> 8);
                    RTCP_pack_Header[11] = (byte)(packNumber & 0x000000ff);

                    RTCP_pack_Header[40] = (byte)((packNumber & 0xff000000) >> 24);
                    RTCP_pack_Header[41] = (byte)((packNumber & 0x00ff0000) >> 16);
                    RTCP_pack_Header[42] = (byte)((packNumber & 0x0000ff00) >> 8);
                    RTCP_pack_Header[43] = (byte)(packNumber & 0x000000ff);
                    
					byte[] requestBytes;
					// With HasSupport the packet goes out as the UTF-8 bytes of its Base64 text;
					// otherwise the raw bytes are written.
					if (rtpChannelKeepAliver.HasSupport)
					{
						requestBytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(RTCP_pack_Header));
					}else{
						requestBytes = RTCP_pack_Header;
					}
					
					try
                    {
                        if (socketStream == null) return;

                        if (rtpChannelKeepAliver.HasSupport)
                        {
							SocketStreamForSendRTCP_RR.Write(requestBytes, 0, requestBytes.Length);
                        }
                        else
                        {
                            SocketStreamForSendRTCP_RR.Write(RTCP_pack_Header, 0, RTCP_pack_Header.Length);
                        }
                    }
                    catch (Exception ex)
                    {
						// Send failures are only logged, so reading carries on after a failed RTCP
						// write.
						Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
			    }
		}
        // Reached either when a read returns zero, which throws here, or when cancellation is seen
        // with data just read, which returns normally.
        if(bytesCount <=0){
            throw new Exception("Ошибка чтения из сокета 3");
        }

        }
    }
