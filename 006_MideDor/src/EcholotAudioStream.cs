/*
 * Receives raw audio from a camera over a TCP connection and feeds it to a sound frame assembler.
 * Connect opens a socket to the camera address, on the port given by the plugin's external port
 * descriptor, and sends a one-line channel selection. ReceiveLoop then reads fixed-size blocks
 * while data is pending, and on its timer it submits empty video frames alongside the audio.
 * Disconnect closes the client, which also closes the network stream taken from it.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.SubStreamParameters;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Utils.Network;
using System;
using System.Net.Sockets;
using System.Text;

public class EcholotAudioStream : FrameProviderBase9
{
    private const int _readBufferSize = 1600;
    /// <summary>
    /// Interval in milliseconds passed with _timer to DeltaTimer when deciding whether to submit an
    /// empty video frame.
    /// </summary>
    private const int _separatorsTimeOutMs = 1000;
    private readonly string _server;
    private readonly int _port;
    private readonly SoundFrameAssembler _soundFrameAssembler;
    private readonly FrameAssembler3 _videoFrameAssembler;
    private readonly IFrameContext _frameContext;
    private readonly IAudioFormat _soundFormat;
    private TcpClient _tcpClient;
    private NetworkStream _netStream;
    /// <summary>
    /// Starts as null; within this class, only DeltaTimer reads and updates it, through a ref
    /// argument.
    /// </summary>
    private int? _timer;

    public EcholotAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _frameContext = new PlainVideoCodec();
        _soundFormat = new PcmAudioDecoder(8000, 16, 1, GBitOrder.MostSignificantBitFirst);
        _server = CameraNetworkInfo.GetIpAddress(conParams);
        // Порт для локальной трансляции
        _port = CameraNetworkInfo.GetExternalNetworkPort(conParams, SprutSrSeriesCameraDevicePlugin.ExternalPortDescriptor);
        _soundFrameAssembler = new SoundFrameAssembler(PacketPool);
        _soundFrameAssembler.SoundFrame += SoundFrameAssemblerSoundFrame;
        _videoFrameAssembler = new FrameAssembler3(PacketPool);
        _videoFrameAssembler.FrameReceived += VideoFrameAssemblerVideoFrame;
    }

    protected override bool Connect()
    {
        _tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(_server, _port);
        _netStream = _tcpClient.GetStream();
        // The command is a single text line: a zero-based number of 1 sends channel=1 followed by
        // a newline.
        string command = string.Format("channel={0}\n", CameraNetworkInfo.GetChannelNumberThatStartsFromZero(conParams));
        // The using block releases the pooled bytes once the write returns.
        using (IReferencedBytes referencedBytes = ReferencedBytesFactory.CreateReferencedBytesFromString(Encoding.UTF8, command, PacketPool))
        {
            StreamIo.SafelyWriteAllBytes(_netStream, referencedBytes);
        }
        return true;
    }

    protected override void Disconnect()
    {
        _tcpClient.Close();            
    }

    protected override void ReceiveLoop()
    {
        var separatorsTimeOut = new FramePacer(50);
        using (IReferencedBytes referencedBytes = PacketPool.CreateReferencedBytes(_readBufferSize))
        {
            while (!IsCompletedReceiveSocket)
            {
                if (DeltaTimer.IsExpired(ref _timer, _separatorsTimeOutMs, false))
                {
                    // An empty payload is submitted as a complete frame with the PlainVideoCodec
                    // context.
                    AssemblyAndSendFrame(new byte[0]);
                }

                if (_netStream.DataAvailable)
                {
                    // The full buffer length is requested, and the same buffer range is then
                    // appended to the sound assembler with the PCM format.
                    StreamIo.SafelyReadAllBytes(_netStream, referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
                    _soundFrameAssembler.AppendBuffer(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length, _soundFormat);
                }
                else
                {
                    // With no data pending, the loop calls CheckExpired on the pacer created with
                    // 50 instead of reading.
                    separatorsTimeOut.CheckExpired();
                }
            }
        }
    }

    private void AssemblyAndSendFrame(byte[] data)
    {
        _videoFrameAssembler.Submit(data, true, _frameContext);
    }
}
