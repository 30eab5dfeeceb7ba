using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;

/// <summary>
/// The audio of one TI-6000WD call: G.711 mu-law in RTP over UDP. The station's audio is handed to writeFrame
/// (when the call goes out to the sound output, callAta); the server's sound frames go to the station once the
/// call is answered (StartTransmission).
/// </summary>
internal class MediaChannel
{
    private const int RtpHeaderSize = 12;

    private readonly IBytesMemoryManager _memoryManager;
    private readonly Action<RawFrame> _writeFrame;
    private readonly bool _soundOut;
    private UdpClient _client;
    private IPEndPoint _station;
    private volatile bool _transmitting;
    private ushort _sequence;
    private uint _timestamp;

    public MediaChannel(IBytesMemoryManager memoryManager, Action<RawFrame> writeFrame, bool soundOut)
    {
        _memoryManager = memoryManager;
        _writeFrame = writeFrame;
        _soundOut = soundOut;
    }

    /// <summary>Opens the call's audio socket; the invite response names its port (audio-send) and the station's.</summary>
    public void Start(IPAddress stationAddress, IPAddress callerAddress, ref AudioInfo audio)
    {
        StopTransmission();
        var client = UdpClientFactory.Create(null, 0, false, true, false, false);
        _client = client;
        _station = new IPEndPoint(callerAddress ?? stationAddress, audio._StationPort);
        audio._ClientAudio = ((IPEndPoint)client.Client.LocalEndPoint).Port;
        audio._RemoteAudio = audio._StationPort;
        new Thread(() => Receive(client)) { IsBackground = true, Name = "TI-6000WD audio" }.Start();
    }

    public void StartTransmission()
    {
        _transmitting = true;
    }

    public void StopTransmission()
    {
        _transmitting = false;
        var client = _client;
        _client = null;
        client?.Close();
    }

    public void SendSoundFrame(RawSoundFrame frame)
    {
        var client = _client;
        if (!_transmitting || client == null || frame.UndecodedRefData == null)
            return;
        var data = frame.UndecodedRefData;
        var packet = new byte[RtpHeaderSize + data.Length];
        packet[0] = 0x80;
        EndianBitConverter.WriteBigEndian(packet, 2, 2, _sequence++);
        EndianBitConverter.WriteBigEndian(packet, 4, 4, _timestamp);
        _timestamp += (uint)data.Length;
        Buffer.BlockCopy(data.Buffer, data.Offset, packet, RtpHeaderSize, data.Length);
        client.Send(packet, packet.Length, _station);
    }

    private void Receive(UdpClient client)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (client == _client)
        {
            byte[] packet;
            try
            {
                packet = client.Receive(ref from);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                continue;
            }
            catch (Exception)
            {
                return;
            }
            if (_soundOut && packet.Length > RtpHeaderSize)
                _writeFrame(new RawG711UFrame(_memoryManager.CreateReferencedBytesFrom(packet, RtpHeaderSize, packet.Length - RtpHeaderSize)));
        }
    }
}
