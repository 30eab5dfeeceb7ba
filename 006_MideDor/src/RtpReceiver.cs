/*
 * Receives RTP datagrams from a UdpClient on a worker thread and passes each packet's payload,
 * with its marker bit, to settings.FrameReceived. The loop remembers the last accepted sequence
 * number. A packet is delivered only if it follows that number directly or is the first packet
 * after a marker; otherwise the callback receives null. An optional HeaderPrefix goes on every
 * payload, or only on the first packet of a frame. Any exception, from a malformed packet or from
 * the socket, ends the loop silently.
 */
using System.Linq;
using System.Threading;
using System;
using System.Net.Sockets;
using System.Net;

public class RtpReceiver
{
    // Клиент, получающий данные
    private UdpClient udpClient = null;
	private StreamSettings settings = null;
	
    // Конструктор
	public RtpReceiver(UdpClient udpClient, StreamSettings settings)
    {
		this.udpClient = udpClient;
		this.settings = settings;
	}

	// Основной метод класса, вызывающийся при подключении потока
	private void ReceiveLoop(WorkerContext context)
    {
		try
		{
			// Инициализируем необходимые иерменные
			IPEndPoint remoteIp = new IPEndPoint(IPAddress.Any, 0);
			int length = 0;
			int offset = 0;
			bool isValid;
			ushort lastSequence = 0;
			ushort sequence = 0;
			bool isFirst = true;
			int received = 0;
			
			byte[] data;
			CancellationToken cancellationToken = context.Token;
			// Receive blocks, so a cancellation request is only seen after the next datagram
			// arrives.
			while (!cancellationToken.IsCancellationRequested && (data = udpClient.Receive(ref remoteIp)) != null)
			{
				offset = 0;
				received = data.Length;
				length = data.Length;
				// Datagrams shorter than 4 bytes are skipped; those of 4 to 11 bytes make
				// RtpPacket21 throw, which exits the loop through the catch.
				if (received - offset >= 4)
				{
					isValid = true;
					length = received;
					if (isValid)
					{
						RtpPacket21 packet = new RtpPacket21(data, offset, length);
						
						bool isParsed = true;
						if (isParsed)
						{
							// Интересующая нас переменная
							sequence = packet.SequenceNumber;
							// The 16-bit unsigned difference handles wraparound: last 65535 and
							// new 0 give 1. isFirst admits a packet whatever its sequence number.
							if ((ushort)(sequence - lastSequence) == 1 | isFirst)
							{
								// A payload-type mismatch skips delivery but still advances
								// lastSequence and clears isFirst.
								if (settings.ExpectedPayloadType == packet.PayloadType)
								{
									byte[] payload = null;
									if(settings.HeaderPrefix != null)
									{
										// With PrependHeaderOnFirst set, the prefix goes only on a
										// frame's first packet; without it, every packet gets the
										// prefix.
										if ((settings.PrependHeaderOnFirst & isFirst) || !settings.PrependHeaderOnFirst)
										{
											payload = new byte[packet.PayloadLength + settings.HeaderPrefix.Length];
											Buffer.BlockCopy(settings.HeaderPrefix, 0, payload, 0, settings.HeaderPrefix.Length);
											Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, payload, settings.HeaderPrefix.Length, packet.PayloadLength);
										}
										else
										{
											payload = new byte[packet.PayloadLength];
											Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, payload, 0, packet.PayloadLength);
										};
									}
									else
									{
										payload = new byte[packet.PayloadLength];
										Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, payload, 0, packet.PayloadLength);
									};
									
									// Empty payloads are never passed to the callback.
									if (payload != null && payload.Length != 0 && settings.FrameReceived != null)
									{
										settings.FrameReceived(payload, packet.Marker);
									}
								}
								isFirst = false;
								lastSequence = sequence;
							}
							else if (settings.FrameReceived != null)
							{
								// On a sequence gap the callback gets null and lastSequence stays
								// unchanged, so following packets also report null until a marker
								// packet sets isFirst again.
								settings.FrameReceived(null, packet.Marker);
							};
							
							// Интересующая нас переменная
							if (packet.Marker)
							{
								// The packet after a marker starts a new frame and is accepted
								// whatever its sequence number.
								isFirst = true;
							}
						}
					}
					offset += length;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	// Отвечает за открытие потока
	public WorkerThread StartReceiving()
    {
		// Passes ReceiveLoop as a ListenHandler to WorkerThread.Start; the loop checks its
		// context's token before each receive.
		WorkerThread result = WorkerThread.Start(new ListenHandler(ReceiveLoop));
		
		return result;
	}
}
