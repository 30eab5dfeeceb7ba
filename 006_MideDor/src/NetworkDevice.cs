/*
 * Stream device using message type 0xd2 and exposing its client stream as DataStream.
 */
using System.Net.Sockets;

public class NetworkDevice : StreamDeviceBase
{
    const byte ID_VIDEO_HEADER = 0xd2;

    public NetworkStream DataStream => ClientStream;

    protected override byte MessageType => ID_VIDEO_HEADER;
}
