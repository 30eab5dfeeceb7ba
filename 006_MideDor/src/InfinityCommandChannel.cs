using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The command connection of Infinity NS series equipment (DC.cs `StreamRequestSession`; named there CommandChannel,
/// which 097's shared-memory channel already is): a TCP connection on the type's video port (30001, the plug-in's
/// TorvizoVideoPort), over which commands go and the stream's packets come back. No file gives the command framing:
/// a command is sent in the packet form the replies and video carry (VideoFrameHeader3: 70-byte header, signature
/// FF 01 00 00, payload length big-endian at 47), its number in the header's second word; a request's answer is the
/// next packet's payload (value chosen).
/// </summary>
internal class InfinityCommandChannel
{
    const int HeaderSize = 70;
    const int PayloadLengthOffset = 47;
    const int CommandOffset = 4;
    const int VideoPort = 30001;

    readonly ConnectionParameters _conParams;
    TcpClient _client;

    public InfinityCommandChannel(ConnectionParameters conParams, IBytesMemoryManager bytesMemoryManager)
    {
        _conParams = conParams;
    }

    public NetworkStream Stream => _client.GetStream();

    public void Connect()
    {
        int port = _conParams.ExternalNetworkPortStorage[VideoPort].PortValue;
        _client = SocketFactory.CreateClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);
        _client.Connect(ConnectionHelper.GetIpAddress(_conParams), port);
    }

    public void Disconnect() => _client?.Close();

    public void SendCommand(int command, string payload)
    {
        var body = Encoding.UTF8.GetBytes(payload);
        var packet = new byte[HeaderSize + body.Length];
        packet[0] = 0xFF;
        packet[1] = 0x01;
        packet[CommandOffset] = (byte)command;
        packet[CommandOffset + 1] = (byte)(command >> 8);
        packet[PayloadLengthOffset] = (byte)(body.Length >> 24);
        packet[PayloadLengthOffset + 1] = (byte)(body.Length >> 16);
        packet[PayloadLengthOffset + 2] = (byte)(body.Length >> 8);
        packet[PayloadLengthOffset + 3] = (byte)body.Length;
        body.CopyTo(packet, HeaderSize);
        Stream.WriteBytes(packet);
    }

    public string SendRequest(int command, string payload)
    {
        SendCommand(command, payload);
        var header = new byte[HeaderSize];
        Stream.ReadFully(header, 0, HeaderSize);
        var length = BigEndianReader.Instance().ReadInt32(header, PayloadLengthOffset);
        var body = new byte[length];
        Stream.ReadFully(body, 0, length);
        return Encoding.UTF8.GetString(body);
    }
}
