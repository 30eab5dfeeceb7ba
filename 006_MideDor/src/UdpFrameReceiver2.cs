/*
 * Reads RTP packets from a UDP socket in a worker started by BeginReceive and forwards payloads
 * through the OnFrame callback of the stored RtpSendRequest. Packets must have consecutive
 * sequence numbers, are filtered by payload type, and may be prefixed with the request's Payload
 * bytes. A break in sequence is reported as a null payload, and any exception ends the loop
 * silently.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class UdpFrameReceiver2
{
    private UdpClient _udpClient;
    private RtpSendRequest _sendRequest;

    public UdpFrameReceiver2(UdpClient udpClient, RtpSendRequest sendRequest)
    {
        _udpClient = udpClient;
        _sendRequest = sendRequest;
    }

    private void Receive(WorkerContext context)
    {
        try
        {
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
            int posOfStartInBufferArr = 0;
            int lengthToWorkWith = 0;
            ushort lastSequenceNumber = 0;
            ushort sequenceNumber = 0;
            bool isFrameStart = true;
            int totalCountOfBytesReceived = 0;
            byte[] data;
            CancellationToken cancellationToken = context.CancellationToken;
            while (!cancellationToken.IsCancellationRequested)
            {
                // Receive blocks, so cancellation is seen only after the next datagram arrives.
                data = _udpClient.Receive(ref remoteEP);
                if (data == null)
                {
                    break;
                }
                posOfStartInBufferArr = 0;
                totalCountOfBytesReceived = data.Length;
                lengthToWorkWith = data.Length;
                // Datagrams shorter than 4 bytes are skipped.
                if (totalCountOfBytesReceived - posOfStartInBufferArr >= 4)
                {
                    lengthToWorkWith = totalCountOfBytesReceived;
#pragma warning disable 612
                    RtpPacket4 packet = new RtpPacket4(data, posOfStartInBufferArr, lengthToWorkWith);
#pragma warning restore 612
                    sequenceNumber = packet.SequenceNumber;
                    // The ushort cast handles wraparound: 65535 followed by 0 gives 1. The first
                    // packet of a frame is accepted whatever its number.
                    if ((ushort)(sequenceNumber - lastSequenceNumber) == 1 || isFrameStart)
                    {
                        // Only packets whose payload type equals _sendRequest.Timestamp are
                        // delivered, but sequence tracking below still advances for the others.
                        if (_sendRequest.Timestamp == packet.PayloadType)
                        {
                            byte[] preparedArr = null;
                            // With IsKeyFrame set, the Payload prefix goes only before the first
                            // packet of a frame; otherwise it goes before every packet.
                            if (_sendRequest.Payload != null && ((_sendRequest.IsKeyFrame && isFrameStart) || (!(_sendRequest.IsKeyFrame))))
                            {
                                preparedArr = new byte[packet.PayloadLength + _sendRequest.Payload.Length];
                                Buffer.BlockCopy(_sendRequest.Payload, 0, preparedArr, 0, _sendRequest.Payload.Length);
                                Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, preparedArr, _sendRequest.Payload.Length, packet.PayloadLength);
                            }
                            else
                            {
                                preparedArr = new byte[packet.PayloadLength];
                                Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, preparedArr, 0, packet.PayloadLength);
                            }
                            if (preparedArr != null && preparedArr.Length > 0)
                            {
                                if (_sendRequest.OnFrame != null)
                                {
                                    _sendRequest.OnFrame(preparedArr, packet.Marker);
                                }
                            }
                        }
                        isFrameStart = false;
                        lastSequenceNumber = sequenceNumber;
                    }
                    else
                    {
                        // On a gap lastSequenceNumber is not updated, so later packets keep
                        // failing the check and each sends null until a marker packet sets
                        // isFrameStart; after 10, receiving 12 then 13 sends null twice.
                        if (_sendRequest.OnFrame != null)
                            _sendRequest.OnFrame(null, packet.Marker);
                    }
                    // The marker closes a frame, so the next packet is treated as a frame start
                    // whether or not this one was accepted.
                    if (packet.Marker)
                    {
                        isFrameStart = true;
                    }
                    posOfStartInBufferArr = posOfStartInBufferArr + lengthToWorkWith;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public ThreadHelper BeginReceive()
    {
        // Starts Receive through ThreadHelper and returns its handle to the caller.
        ThreadHelper worker = ThreadHelper.Start(new WorkerCallback(Receive));
        return worker;
    }
}
