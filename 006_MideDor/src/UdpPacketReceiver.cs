/*
 * Reads UDP datagrams on a background thread, parses each as an RTP packet and hands payloads of
 * the channel's payload type to its frame callback, optionally preceded by the channel's prefix
 * bytes. Any exception, including one from Receive, ends the loop silently and with it the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class UdpPacketReceiver
{
  UdpClient udpClient;
  RtpChannelReceiver channel;
  public UdpPacketReceiver(UdpClient udpClient, RtpChannelReceiver channel)
  {
    this.udpClient = udpClient;
    this.channel = channel;
  }
  void ReceiveLoop()
  {
    try
    {
      IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
      int length = 0;
      int offset = 0;
      UInt16 lastSequence = 0;
      UInt16 sequence = 0;
      Boolean frameStart = true;
      Int32 size = 0;
      Byte[] datagram;

      while ((datagram = udpClient.Receive(ref endPoint)) != null)
      {
        offset = 0;
        size = datagram.Length;
        length = datagram.Length;
        if (size - offset >= 4)
        {
          CameraStreaming.RtpPacket packet = new CameraStreaming.RtpPacket(datagram, offset, length);
          sequence = packet.SequenceNumber;
          // The UInt16 cast makes sequence wrap work: from 65535 to 0 the difference is 1. At a
          // frame start any sequence is accepted.
          if ((UInt16)(sequence - lastSequence) == 1 | frameStart)
          {
            if (channel.payloadType == packet.PayloadType)
            {
              Byte[] payload = null;
              // & binds tighter than ||. With prependPrefix set, only the first packet of
              // a frame gets the prefix; otherwise every packet does.
              if (channel.prefixData != null && (channel.prependPrefix & frameStart || !channel.prependPrefix))
              {
                payload = new Byte[packet.PayloadLength + channel.prefixData.Length];
                Buffer.BlockCopy(channel.prefixData, 0, payload, 0, channel.prefixData.Length);
                Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, payload, channel.prefixData.Length, packet.PayloadLength);
              }
              else
              {
                payload = new Byte[packet.PayloadLength];
                Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, payload, 0, packet.PayloadLength);
              }
              if (payload != null && payload.Length != 0 && channel.frameCallback != null)
              {
                channel.frameCallback(payload, packet.Marker);
              }
            }
            // Sequence tracking advances even for packets of other payload types.
            frameStart = false;
            lastSequence = sequence;
          }
          else
          {
            // On a gap the callback gets null. lastSequence is not updated, so every packet up to
            // and including the next marker is reported as null, and the packet after it restarts
            // the frame.
            if (channel.frameCallback != null)
              channel.frameCallback(null, packet.Marker);
          }
          if (packet.Marker)
          {
            frameStart = true;
          }
        }
      }
    }
    catch (Exception)
    {
    }
  }

  public Thread StartReceiveThread()
  {
    // Stack size is 102400 bytes; a background thread does not keep the process alive.
    Thread thread = new Thread(new ThreadStart(ReceiveLoop), 1024 * 100);
    thread.IsBackground = true;
    thread.Start();
    return thread;
  }
}
