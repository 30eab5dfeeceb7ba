/// <summary>
/// Connects over RTSP by opening TCP, sending DESCRIBE, sending SETUP for some transports,
/// rebuilding ContentBase and sending PLAY. StartReceiving then reads interleaved media from the
/// connection stream and passes video and audio frames to the caller's handlers. Over the same
/// stream, DuplexAudioSender sends sound frames given to SendAudioFrame. The reader, the sender and
/// Disconnect share syncRoot. Call Connect before StartReceiving, and StartReceiving before
/// SendAudioFrame.
/// </summary>
public class RtspStreamClient3: RtspClientBase
{
    private DuplexAudioSender audioSender;

    protected string StreamPath;

    protected int ChannelNumber;

    private System.Action<byte[], NvrMediaFrame> videoPacketHandler;

    private System.Action<byte[], NvrMediaFrame> audioPacketHandler;

    private object syncRoot = new object();

    public RtspStreamClient3(string strRtspUrl, int iMaxRtpMsTimeDiff, ArchiveStreamSettings conParams, Gardalor.ITcpClientFactory tcpClientFactory): base(conParams, tcpClientFactory)
    {
        StreamPath = strRtspUrl;

        // The second constructor argument is kept as the channel number handed to
        // FrameReassembler.
        ChannelNumber = iMaxRtpMsTimeDiff;
    }
 
    public override bool Connect()
    {
        try
        {
            if (!this.ConnectTcp())
            {
                return false;
            }

            if (!base.Describe())
            {
                return false;
            }

            if (base.GetNetworkStreamType() == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.Unknown)
            {
                return false;
            }

            // SETUP runs only for these four transport types; any other known type goes straight
            // to PLAY.
            if (base.GetNetworkStreamType() == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.Interleaved ||
                base.GetNetworkStreamType() == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.Udp ||
                base.GetNetworkStreamType() == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.Multicast ||
                base.GetNetworkStreamType() == Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.Via)
            {
                if (!base.Setup())
                {
                    return false;
                }
            }
            this.UpdateContentBase();

            if (!this.Play())
            {
                return false;
            }

            return true;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Не удалось подключиться по RTSP");
        }

        return false;
    }

    private void UpdateContentBase()
    {
        RtspSession4.ContentBase = string.Format("rtsp://{0}:{1}{2}", this.host, this.port, StreamPath);
    }

    public virtual void StartReceiving(System.Action<byte[], NvrMediaFrame> bhPacket, System.Action<byte[], NvrMediaFrame> ahPacket,System.Threading.CancellationToken cancelToken)
    {
        try
        {
            videoPacketHandler = bhPacket;

            audioPacketHandler = ahPacket;

            var lstCallbacks = new System.Collections.Generic.List<FrameSubscriber3>();

            lstCallbacks.Add(new FrameSubscriber3(this.OnVideoPacket, MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType.Video));

            lstCallbacks.Add(new FrameSubscriber3(this.OnAudioPacket, MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType.Audio));

            // The one connection stream is handed to both the audio sender and the reader, each
            // with the same syncRoot.
            var localStream = RtspConnection.GetStream();

            this.audioSender = new DuplexAudioSender(localStream, this.syncRoot);

            this.audioSender.Start();

            var orderManager = new FrameReassembler(lstCallbacks, this.ChannelNumber);

            // Chunks are split on the interleaved marker with a 4-byte header and parsed by
            // ParseChunk. The reassembler then calls OnVideoPacket or OnAudioPacket by media type.
            // An ObjectDisposedException ends receiving without logging.
            var rtpReader = new StreamReceiver(localStream, this.ParseChunk, orderManager.ProcessChunk, InterleavedPacket2.HeaderLength, InterleavedPacket2.InterleavedMarker, this.syncRoot, true);

            rtpReader.StartReading(cancelToken);
        }
        catch (System.ObjectDisposedException)
        {

        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "67E82380-BF0E-4D13-B754-433BE457CD98");
        }
    }

    private ParsedChunk ParseChunk(Basic.Data.ByteDataChunk cnkIn)
    {
        // Payload size is bytes 2–3, big-endian, and the chunk ends 4 bytes after the payload:
        // bytes 24 00 05 DC give 1500 and an end offset of 1504.
        var rtpData = new InterleavedPacket2(cnkIn.Buffer, cnkIn.BeginOffset);

        return new ParsedChunk(rtpData.HeaderBytes, InterleavedPacket2.HeaderLength, InterleavedPacket2.DefaultOffset, rtpData.PayloadSize, rtpData.EndOffset, 0);
    }

    public override bool Disconnect()
    {
        try
        {
            // This takes the syncRoot lock that was also given to the reader and the audio sender.
            lock (this.syncRoot)
            {
                base.Disconnect();
            }

            // audioSender is null when StartReceiving never ran or Disconnect has already run.
            if (this.audioSender != null)
            {
                this.audioSender.Stop();

                this.audioSender = null;
            }

            return true;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "F689069C-E814-4A79-A2E2-A9734B23477F");
        }

        return false;
    }

    private void OnVideoPacket(byte[] data, NvrMediaFrame frameInfo)
    {
        this.videoPacketHandler(data, frameInfo);
    }

    private void OnAudioPacket(byte[] data, NvrMediaFrame frameInfo)
    {
        this.audioPacketHandler(data, frameInfo);
    }

    public void SendAudioFrame(Gardalor.Frames.Sound.RawSoundFrame soundFrame0)
    {
        // This fails with audioSender null before StartReceiving or after Disconnect.
        this.audioSender.SendSoundFrame(soundFrame0);
    }
}
