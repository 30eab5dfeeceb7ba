/*
 * Reads RTP datagrams from a UdpClient on a background thread and passes each accepted payload to
 * the RtpChannel3's DataReceived callback, together with the packet's marker bit. Packets are
 * accepted only in sequence order, and the channel's payload type and optional prefix decide what
 * is forwarded.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class UdpFrameReceiver
{
	private System.Net.Sockets.UdpClient udpClient;

	private RtpChannel3 channel;

	public UdpFrameReceiver(UdpClient client, RtpChannel3 rtpChannel)
	{
		this.udpClient = client;
		this.channel = rtpChannel;
	}

	private void ReceiveLoop()
	{
		try
		{
			IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
			int auxDataLimitIndex = 0;
			int auxDataRemains = 0;
			bool isValid = false;
			ushort lastSequence = 0;
			ushort sequence = 0;
			bool isFrameStart = true;
			int auxOffset = 0;
			byte[] datagram;
			// Receive blocks until a datagram arrives; any exception, such as one caused by
			// closing the client, ends the loop and the thread.
			while ((datagram = this.udpClient.Receive(ref remoteEndPoint)) != null)
			{
				auxDataRemains = 0;
				auxOffset = datagram.Length;
				auxDataLimitIndex = datagram.Length;
				if (auxOffset - auxDataRemains >= 4)
				{
					isValid = true;
					auxDataLimitIndex = auxOffset;
					if (isValid)
					{
						RtpPacket2 packet = new RtpPacket2(datagram, auxDataRemains, auxDataLimitIndex);
						bool isAccepted = true;
						if (isAccepted)
						{
							sequence = packet.SequenceNumber;
							// The ushort difference handles wrap-around: with last 65535 and new
							// 0, (ushort)(0 - 65535) = 1. After a gap, lastSequence and
							// isFrameStart stay unchanged, so later packets are refused until a
							// marker packet sets isFrameStart, and the next packet is then
							// accepted whatever its number.
							if ((ushort)(sequence - lastSequence) == 1 | isFrameStart)
							{
								if (this.channel.PayloadType == packet.PayloadType)
								{
									byte[] payload = null;
									// With PrefixOnlyAtFrameStart set, the prefix goes only on a
									// frame's first packet; otherwise it goes on every packet. A
									// 4-byte prefix and a 100-byte payload give 104 bytes.
									if (this.channel.Prefix != null && ((this.channel.PrefixOnlyAtFrameStart && isFrameStart) || !this.channel.PrefixOnlyAtFrameStart))
									{
										payload = new byte[packet.PayloadLength + this.channel.Prefix.Length];
										Buffer.BlockCopy(this.channel.Prefix, 0, payload, 0, this.channel.Prefix.Length);
										Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, payload, this.channel.Prefix.Length, packet.PayloadLength);
									}
									else
									{
										payload = new byte[packet.PayloadLength];
										Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, payload, 0, packet.PayloadLength);
									}
									if (payload != null && payload.Length != 0 && this.channel.DataReceived != null)
									{
										this.channel.DataReceived(payload, packet.Marker);
									}
								}
								isFrameStart = false;
								lastSequence = sequence;
							}
							else
							{
								// A sequence gap is reported to the channel as a null payload.
								if (this.channel.DataReceived != null)
									this.channel.DataReceived(null, packet.Marker);
							}
							if (packet.Marker)
							{
								isFrameStart = true;
							}
						}
					}
					auxDataRemains += auxOffset;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public Thread StartReceiveThread()
	{
		// Runs as a background thread with a 100 KB stack, so it does not keep the process alive.
		Thread thread = new Thread(new ThreadStart(this.ReceiveLoop), 102400);
		thread.IsBackground = true;
		thread.Start();
		return thread;
	}
}
