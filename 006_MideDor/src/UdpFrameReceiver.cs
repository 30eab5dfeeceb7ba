/*
 * Reads RTP datagrams from one UdpClient on a worker obtained through ThreadHelper, and hands
 * payloads to the onData callback of the PendingFrame given at construction. ReceiveLoop tracks
 * sequence numbers and whether a frame is starting, which a marker packet resets, and it reports
 * gaps with null data.
 */
#region

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Basic;
using MideDor.DevCon.SimpleIP.Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

#endregion

// ReSharper disable once CheckNamespace

// ReSharper disable CheckNamespace

// ReSharper restore CheckNamespace
/// <summary>
///     Класс для принятия данных с одного порта
/// </summary>
public class UdpFrameReceiver
{
    private PendingFrame pendingFrame;
    private UdpClient udpClient;

    public UdpFrameReceiver(UdpClient udpClient, PendingFrame parent)
    {
        this.udpClient = udpClient;
        pendingFrame = parent;
    }

    private void ReceiveLoop(WorkerContext port)
    {
        // Any exception, including one from Receive, ends the loop without a callback, so
        // receiving stops silently.
        try
        {
            // Receive overwrites ep with each sender, so one instance is reused for the whole
            // loop.
            var ep = new IPEndPoint(IPAddress.Any, 0);

            int start = 0;
            int elementEnd;

            ushort prev = 0;
            ushort curr = 0;
            bool isStart = true;

            int end = 0;

            while (!port._BnMQ2hziwqPjoGLVIrjwBNoymSg.IsCancellationRequested)
            {
                byte[] buffer;
                if ((buffer = udpClient.Receive(ref ep)) == null) break;
                start = 0;
                end = buffer.Length;

                // Datagrams under 4 bytes are skipped without a callback.
                if (start + 4 <= end)
                {
                    elementEnd = end;

                    var packet = new RtpPacket15(buffer, start, elementEnd);
                    if (packet.rawData == null || packet.payloadOffset < 0 || packet.payloadLength < 0 ||
                        packet.payloadOffset > packet.rawData.Length - packet.payloadLength)
                    {
                        continue;
                    }
                    // The cast to ushort makes wraparound count as consecutive: prev 65535 and
                    // curr 0 give 1. isStart accepts the first packet of a frame whatever its
                    // number.
                    if ((ushort)((curr = packet.sequenceNumber) - prev) == 1 || isStart)
                    {
                        if (pendingFrame.timestamp == packet.payloadType)
                        {
                            byte[] output;
                            // When pendingFrame.data is set, it goes in front of the payload of
                            // every packet if isKeyFrame is false, but only of the first packet of
                            // a frame if it is true.
                            if (pendingFrame.data != null && (pendingFrame.isKeyFrame && isStart || !pendingFrame.isKeyFrame))
                            {
                                output = new byte[packet.payloadLength + pendingFrame.data.Length];
                                Buffer.BlockCopy(pendingFrame.data, 0, output, 0, pendingFrame.data.Length);
                                Buffer.BlockCopy(packet.rawData, packet.payloadOffset, output,
                                                 pendingFrame.data.Length, packet.payloadLength);
                            }
                            else
                            {
                                output = new byte[packet.payloadLength];
                                Buffer.BlockCopy(packet.rawData, packet.payloadOffset, output, 0, packet.payloadLength);
                            }

                            if (output != null && output.Length > 0 && pendingFrame.onData != null)
                            {
                                pendingFrame.onData(output, packet.marker);
                            }
                        }

                        isStart = false;
                        prev = curr;
                    }
                    else
                    {
                        // prev is not updated on a gap, so each later packet also lands here until
                        // a marker packet sets isStart again.
                        pendingFrame.onData(null, packet.marker);
                    }

                    if (packet.marker) isStart = true;
                }
            }
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// ReceiveLoop is handed to ThreadHelper._ZLi6fhekqFe5UXxF2UaW5y0BL6E as a WorkerCallback, and
    /// whatever that returns is given back.
    /// </summary>
    public ThreadHelper StartReceiving()
    {
        var port = ThreadHelper._ZLi6fhekqFe5UXxF2UaW5y0BL6E(new WorkerCallback(ReceiveLoop));
        return port;
    }
}
