/// <summary>
/// Streams audio from a Sprut device over a raw TCP connection and pairs it with placeholder video.
/// OpenStream connects to the device's audio port and sends a text line naming the zero-based
/// channel. PlaybackLoop then reads fixed-size blocks and hands each one to AudioFrameDispatcher as
/// 16-bit 8 kHz mono PCM; decoded audio goes out through PushSecondaryFrame. On a timer it also
/// submits a mock MJPEG payload to VideoStreamDecoder, whose frames go out through PushFrame.
/// ClearSources closes the TCP client opened by OpenStream.
/// </summary>
public class SprutAudioProvider : CameraStreamBase
{
    #region Private

    /// <summary>
    /// At 8000 samples/s and 2 bytes per sample, audio arrives at 16000 bytes/s, so each 1600-byte
    /// block holds 800 samples, or 0.1 s of sound.
    /// </summary>
    private const int ReadBufferSize = 1600;
    /// <summary>
    /// Interval passed to TickTimeout between placeholder video frames.
    /// </summary>
    private const int StubFrameInterval = 1000;

    private readonly string ipAddress;
    private readonly int port;

    /// <summary>
    /// Класс, который можно использовать для получения декодированных PCM-аудиоданных с камеры.
    /// </summary>
    private readonly AudioFrameDispatcher soundSource;

    private readonly VideoStreamDecoder videoSource;

    private readonly VideoCodec2 cameraSettings;

    /// <summary>
    /// RAW 16-bit 8 kHz 1 channel, little endian.
    /// </summary>
    private readonly CodecBase audioCodec;

    private System.Net.Sockets.TcpClient tcpClient;
    private System.Net.Sockets.NetworkStream networkStream;

    /// <summary>
    /// Null until the first TickTimeout check in PlaybackLoop. TickTimeout updates it by reference
    /// each time the interval expires.
    /// </summary>
    private int? lastStubFrameTime;

    #endregion

    public SprutAudioProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.cameraSettings = new PlainVideoCodec();
        this.audioCodec = new PcmAudioFormat(
            8000, 16, 
            1, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
        
        this.ipAddress = ConnectionHelper.GetIpAddress(conParams);
        // The port comes from the connection parameters, resolved against the audio port
        // descriptor, whose default is 9930.
        this.port = ConnectionHelper.GetExternalNetworkPort(
            conParams, SprutDevicePlugin.AudioPortDescriptor);

        // Both decoders share the base memoryManager. Audio is pushed as the secondary frame and
        // the placeholder video as the primary frame.
        this.soundSource = new AudioFrameDispatcher(memoryManager);
        this.soundSource.FrameReceived += PushSecondaryFrame;

        this.videoSource = new VideoStreamDecoder(memoryManager);
        this.videoSource.FrameReceived += PushFrame;
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        this.tcpClient = SocketFactory.CreateClient(
            this.conParams.IsNarrow, 
            this.conParams.IsIpv6Enabled);
        // TcpClient.Connect throws if it fails, so OpenStream either returns true or throws.
        this.tcpClient.Connect(this.ipAddress, 
            this.port);

        this.networkStream = this.tcpClient.GetStream();

        // SPRUT SR-series
        var d = string.Format("channel={0}\n", 
            ConnectionHelper.GetChannelNumberThatStartsFromZero(this.conParams));
        // Channel index 0 becomes the UTF-8 bytes of "channel=0\n". The referenced buffer is
        // released as soon as it has been written.
        using (var x = EncodingExtention.ToReferencedBytes(
            System.Text.Encoding.UTF8, d, memoryManager))
        {
            StreamExtensions.WriteBytes(this.networkStream, x);
        }

        return true;
    }

    protected override void ClearSources()
    {
        this.tcpClient.Close();
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken b)
    {
        // Used only when no data is waiting, so an idle connection does not spin the loop.
        var d = new Throttle(50);
        using (var x = memoryManager.CreateReferencedBytes(ReadBufferSize))
        {
            while (!isRunning && !b.IsCancellationRequested)
            {
                // This check runs whether or not audio is arriving, so video frames keep coming at
                // the stub interval even when there is no sound.
                if (TickTimeout.ExpireAndRestart(
                    ref this.lastStubFrameTime, 
                    StubFrameInterval, false))
                {
                    this.SendVideoFrame(FrameKinds.MockMjpegPayload);
                }

                if (this.networkStream.DataAvailable)
                {
                    // ReadFully is asked for the full buffer length, and then the whole buffer is
                    // pushed as one PCM block. Every block is therefore 1600 bytes, whatever
                    // DataAvailable reported.
                    StreamExtensions.ReadFully(
                        this.networkStream, x.Buffer, x.Offset, x.Length);

                    this.soundSource.PushPayload(
                        x.Buffer, x.Offset, x.Length,
                        this.audioCodec);
                }
                else
                {
                    d.WaitIfNeeded();
                }
            }
        }
    }

    private void SendVideoFrame(byte[] b)
    {
        // Submits the payload with the plain video codec settings. Here it is called only with the
        // mock MJPEG payload.
        this.videoSource.Submit(b, true, this.cameraSettings);
    }
}
