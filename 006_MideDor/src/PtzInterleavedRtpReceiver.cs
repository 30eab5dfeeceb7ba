/*
 * Reads an RTSP stream that carries RTP packets interleaved on the same stream, passes each
 * packet's payload to its matching subscription, and writes queued camera commands back onto that
 * stream. ReceiveLoop fills one buffer, and before parsing each read it calls
 * SendQueuedPtzCommand. That method takes at most one string from the queue held under the
 * constructor's Guid and wraps it in a CAMCONTROL request. The loop ends only by exception,
 * including when the stream ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Basic.Deprecated;
using Basic.Queues;

public class PtzInterleavedRtpReceiver : InterleavedRtpReceiver
{
	// ptz-команды
	private Guid _queueId;
	
	/// <summary>
	/// guid must match the Guid used by the controller that fills the queue.
	/// </summary>
	public PtzInterleavedRtpReceiver(Stream str, Stream str2, List<StreamChunk> pts, RtspSessionInfo stopEvent, Guid guid)
		: base(str, str2, pts, stopEvent)
	{
		this._queueId = guid;
	}

	#region [ Обработка данных в потоке ]

	/// <summary>
	/// Each frame is '$', a channel byte and a big-endian two-byte length; for example, bytes 24 00
	/// 05 DC give channel 0 and length 1500. Data starting with RTSP is treated as a server reply,
	/// and any other bytes are logged and skipped up to the next '$'.
	/// </summary>
	public void ReceiveLoop()
	{
		int n, itemLen = 0;
		int head = 0;
		bool ptPack;

		ushort curSpKey = 0, streamKey = 0;
		bool isImg = true;
		byte[] buff = new byte[204800];

		while((n = this.InputStream.Read(buff, 0, ReadBufferSize)) > 0)
		{
			// Отправка накопленных PTZ-команд в поток.
			this.SendQueuedPtzCommand();

			head = 0;
			while(head < n)
			{
				// The header or the RTSP prefix cannot be checked with fewer than four bytes, so
				// the remainder is moved to the front and more data is read.
				while((n - head) < 4)//header size
				{
					int l = n - head;
					System.Buffer.BlockCopy(buff, head, buff, 0, l);
					head = 0;
					n = l;

					l = this.InputStream.Read(buff, n, ReadBufferSize - n);
					if(l <= 0)
					{
						throw new Exception("Ошибка чтения из сокета 1");
					}
					n += l;
				}

				if(buff[head] == '$')
				{
					head++; //skip tag
					var chId = buff[head];	//rtp interleaved channel id
					itemLen = 0;
					ptPack = false;
					foreach(var pt in Subscriptions)
					{
						if(pt.PayloadType == chId)
						{
							ptPack = true;
							break;
						}
					}

					itemLen = (buff[head + 1] << 8) | buff[head + 2];//length of interleaved data
					head += 3;//skip channel and len

					// An incomplete frame is moved to the front (head is never 0 here), and
					// reading continues until itemLen bytes are buffered.
					if(n - head < itemLen)
					{
						int l;
						if(head > 0)
						{
							l = n - head;
							System.Buffer.BlockCopy(buff, head, buff, 0, l);
							head = 0;
							n = l;
						}

						while(n < itemLen)
						{
							l = this.InputStream.Read(buff, n, ReadBufferSize - n);
							if(l <= 0)
							{
								throw new Exception("Ошибка чтения из сокета 2");
							}

							n += l;
						}
					}

					if(ptPack)
					{
						var rtpInfo = new RtpPacket6(buff, head, itemLen);

						bool isVideoRead = false;
						foreach(var channel in Subscriptions)
						{
							// A subscription matches when its PayloadType equals the channel byte
							// and its Timestamp equals the packet's PayloadType. Packets with no
							// match are skipped.
							if(channel.PayloadType == chId && channel.Timestamp == rtpInfo.PayloadType)
							{
								isVideoRead = true;
								break;
							}
						}

						if(isVideoRead)
						{
							streamKey = rtpInfo.SequenceNumber;

							foreach(var pt in Subscriptions)
							{
								if(pt.PayloadType == chId && pt.Timestamp == rtpInfo.PayloadType)
								{
									curSpKey = pt.SequenceNumber;
									isImg = pt.IsEnabled;
									break;
								}
							}

							// A packet is delivered when its sequence number is exactly one past
							// the stored one, with ushort wrap so 65535 followed by 0 counts. It
							// is also delivered when IsEnabled shows that the previous packet
							// carried the marker. For example, stored 100 and arriving 102 with no
							// marker gives OnData(null, marker).
							if(((ushort)(streamKey - curSpKey) == 1) || isImg)
							{
								foreach(var channel in Subscriptions)
								{
									if(channel.PayloadType == chId && channel.Timestamp == rtpInfo.PayloadType)
									{
										byte[] imgBytes = null;

										if(channel.Data != null)
										{
											// Data is put in front of the payload of key-frame
											// subscriptions only for the first packet after a
											// marker; for other subscriptions it is added to every
											// packet.
											if((channel.IsKeyFrame && isImg) || !channel.IsKeyFrame)
											{
												imgBytes = new byte[rtpInfo.PayloadLength + channel.Data.Length];
												System.Buffer.BlockCopy(channel.Data, 0, imgBytes, 0, channel.Data.Length);
												System.Buffer.BlockCopy(rtpInfo.Data, rtpInfo.PayloadOffset, imgBytes, channel.Data.Length, rtpInfo.PayloadLength);
											}
										}

										if(imgBytes == null)
										{
											imgBytes = new byte[rtpInfo.PayloadLength];
											System.Buffer.BlockCopy(rtpInfo.Data, rtpInfo.PayloadOffset, imgBytes, 0, rtpInfo.PayloadLength);
										}

										if(imgBytes != null && imgBytes.Length > 0 && channel.OnData != null)
										{
											channel.OnData(imgBytes, rtpInfo.Marker);
										}

										if(rtpInfo.HasExtension)
										{
											channel.OnMetadata(rtpInfo.ExtensionData);
										}

										break;
									}
								}
							}
							else
							{
								foreach(var channel in Subscriptions)
								{
									if(channel.PayloadType == chId && channel.Timestamp == rtpInfo.PayloadType)
									{
										if (channel.OnData != null)
											channel.OnData(null, rtpInfo.Marker);

										if(rtpInfo.HasExtension)
										{
											channel.OnMetadata(rtpInfo.ExtensionData);
										}

										break;
									}
								}
							}

							foreach(var channel in Subscriptions)
							{
								if(channel.PayloadType == chId && channel.Timestamp == rtpInfo.PayloadType)
								{
									// The stored sequence number is updated for every matched
									// packet, delivered or not, and IsEnabled stays true only
									// after a marker packet.
									channel.SequenceNumber = streamKey;
									channel.IsEnabled = false;

									if(rtpInfo.Marker)
									{
										channel.IsEnabled = true;
									}
									break;
								}
							}
						}
					}
					head += itemLen;
				}
				else if(buff[head] == 'R' && buff[head + 1] == 'T' && buff[head + 2] == 'S' && buff[head + 3] == 'P') //Пришел ответ сервера на RTSP-запрос
				{
					// The reply text up to the next '$' is logged. If no '$' is buffered yet,
					// reading continues until one appears; if the buffer fills to ReadBufferSize
					// first, an exception is thrown.
					int pos = ByteSearch.IndexOf2(buff, new byte[] { (byte)'$' }, head, n - head);

					if(pos != -1)
					{
						Logger.Log("Принят ответ на запрос PTZ." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(buff, head, pos - head));
						head = pos;
					}
					else
					{
						bool isFind = false;

						while(n < ReadBufferSize)
						{
							int l = n - head;
							System.Buffer.BlockCopy(buff, head, buff, 0, l);
							head = 0;
							n = l;

							var ttt = this.InputStream.Read(buff, n, ReadBufferSize - n);

							if(ttt <= 0)
							{
								throw new Exception("Ошибка чтения из сокета 4");
							}

							n += ttt;

							pos = ByteSearch.IndexOf2(buff, new byte[] { (byte)'$' }, head, n - head);

							if(pos != -1)
							{
								Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(buff, head, pos - head));
								head = pos;
								isFind = true;
								break;
							}
						}

						if(!isFind)
						{
							throw new Exception("Не найден следующий RTP-пакет.");
						}
					}
				}
				else
				{
					int pos = ByteSearch.IndexOf2(buff, new byte[] { (byte)'$' }, head, n - head);

					if(pos != -1)
					{
						Logger.Log("Перед rtp-пакетом пришли данные." + Environment.NewLine + "Данные: " + Encoding.UTF8.GetString(buff, head, pos - head));
						head = pos;
					}
					else
					{
						throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
					}
				}
			}
		}

		// After the loop, n holds the last Read result, which is not positive, so this throw runs
		// whenever the stream ends.
		if(n <= 0)
		{
			throw new Exception("Ошибка чтения из сокета 3");
		}
	}
	#endregion

	// Функция для вывода очереди сообщений для PTZ в поток.

	private void SendQueuedPtzCommand()
	{
		// The command is dequeued before the write, so if an IOException occurs it is only logged
		// and the command is lost.
		DataQueue<string> ptzQueue = SubStreamExchangePlace<Guid, DataQueue<string>>.GetItem(this._queueId);

		if(ptzQueue != null && ptzQueue.Count != 0)
		{
			try
			{
				string str = ptzQueue.Dequeue();
				byte[] data = Encoding.UTF8.GetBytes(this.BuildCamControlRequest(str));
				this.InputStream.Write(data, 0, data.Length);
			}
			catch(IOException)
			{
				Logger.Log("Отправка PTZ-команды не удалась");
			}
		}
	}

	// Формирование RTSP-запроса CAMCONTROL с PTZ-командой.

	private string BuildCamControlRequest(string str)
	{
		// CSeq uses the current Session.ChannelStep and then increments it. Authorization is the
		// Base64 of Session.AudioEncoding and Session.MetadataEncoding joined by a colon. Date
		// uses the RFC 1123 format.
		string msg = string.Format("CAMCONTROL {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nCamAction: toserial\r\nActionParam: ptzcmd&baud=0n81&cmd={3}\r\nUser-Agent: {4}\r\nDate: {5}\r\nAuthorization: Basic {6}\r\n\r\n",
			this.Session.ContentBase,
			this.Session.ChannelStep++,
			"(null)",
			str, ClientInfo.UserAgent, DateTime.Now.ToString("r"),
			Base64Encoder.Encode(string.Format("{0}:{1}", this.Session.AudioEncoding, this.Session.MetadataEncoding)));
		return msg;
	}
}
