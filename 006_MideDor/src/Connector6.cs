/*
 * Provides two abstract camera frame sources. ObdalixRTPH264Client binds its FrameReceiver to
 * OnH264Frame, so each assembled H.264 frame goes to the engine and is offered to TryToEndInit.
 * Its Connect resets the stream and channel identity. HttpTcpFallbackCameraSource picks an RTSP
 * stream type from the sound and motion-detection settings and opens a TunnelSession; if that
 * session fails to initialise, it retries with a TcpSession on the RTSP port. After a successful
 * Connect, RegisterFrameCallbacks gives the session its video, audio, metadata and event handlers:
 * video bytes go straight to RawDataSink, and audio becomes a typed sound frame chosen by codec
 * name.
 */
using System;
using System.Globalization;
using System.Text;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Utils.Network;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

public abstract class ObdalixRTPH264Client : FrameProviderBase2
{
    /// <summary>
    /// FrameReady is bound in the constructor, so any bytes a derived class feeds here come back as
    /// completed frames through OnH264Frame.
    /// </summary>
    protected FrameReceiver Receiver = new FrameReceiver();

    public ObdalixRTPH264Client(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Receiver.FrameReady = new FrameReceiver.FrameHandler(OnH264Frame);
    }

    /// <summary>
    /// Receiver calls this once per assembled frame; the frame goes to the shared static engine
    /// hook first, then to TryToEndInit.
    /// </summary>
    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase2.AddReceivedOrRecvedEngineCall(frame);
        base.TryToEndInit(frame);
    }

    /// <summary>
    /// Each connection starts with a fresh StreamId and ChannelId and zeroed counters, so frame
    /// indexes from an earlier connection never continue into the new stream. No network work is
    /// done here, and the result is always true.
    /// </summary>
    protected override bool Connect()
    {
        Receiver.ResetExpiredCounter();
        StreamId = Guid.NewGuid();
        FrameIndex = 0;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }
}

public abstract class HttpTcpFallbackCameraSource : FrameSourceBase
{
    /// <summary>
    /// Passed unchanged to each session constructor together with the Allow flags below; nothing in
    /// this class changes them.
    /// </summary>
    protected bool IsStarted;
    protected CameraSessionBase Session;
    protected bool AllowRtpOverTcp = true;
    protected bool AllowMulticast = true;
    protected bool AllowUdp = true;
    protected bool AllowRtpOverHttp = true;
    /// <summary>
    /// One decoder per instance, sized by the G.711 µ-law frame granularity and used only by the
    /// BG711u audio branch.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public HttpTcpFallbackCameraSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        // Sound on gives VideoAndAudio and sound off gives VideoOnly; motion detection then adds
        // metadata, so sound off with detection on gives VideoAndMetadata.
        RtspStreamType eType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            eType = RtspStreamType.VideoAndAudio;
        else
            eType = RtspStreamType.VideoOnly;

        if (conParams.IsCamMDEnabled)
        {
            if (eType == RtspStreamType.VideoAndAudio)
                eType = RtspStreamType.VideoaAndAudioAndMetadata;//pay attention to previous typo in Core
            else
                eType = RtspStreamType.VideoAndMetadata;
        }

        base.Connect();
        bool blnRes = false;
        Session = new TunnelSession(conParams.Login, conParams.Password, eType, Host, Port, Path, conParams.IsNarrow, AllowMulticast, IsStarted, AllowRtpOverTcp, AllowRtpOverHttp, AllowUdp, conParams.IsIpv6Enabled);
        // The result of this initialisation decides whether the TCP retry below runs.
        blnRes = Session.ServerConnInitialization();
        if (!blnRes)
        {
            Logger.ShowAlertWithoutPush("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            
            Port = int.Parse(NetworkAddressHelper.GetTcpUdpPort(conParams.Address, AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            Session = new TcpSession(conParams.Login, conParams.Password, eType, Host, Port, Path, conParams.IsNarrow, AllowMulticast, IsStarted, AllowRtpOverTcp, AllowRtpOverHttp, AllowUdp, conParams.IsIpv6Enabled);
            blnRes = Session.ServerConnInitialization();
        }
        // Returns the result of whichever session ran last; after a second failure, Session still
        // holds the TcpSession.
        return blnRes;
    }

    protected override void Disconnect()
    {
        try
        {
            if (Session != null)
            {
                Session.StopVideoReceiving();
                Session = null;
            }
        }
        catch (Exception)
        {
            // Session is cleared even when StopVideoReceiving throws, so a later Disconnect will
            // not try to stop it again; the exception is still rethrown.
            Session = null;
            throw;
        }
    }

    /// <summary>
    /// Must run after a successful Connect because it uses Session; the handlers are passed in
    /// video, audio, metadata, event order.
    /// </summary>
    protected override void RegisterFrameCallbacks()
    {
        Session.FinalendServerConnInitialization(
            new Action<byte[], bool>(this.OnDoReceiveVideo),
            new Action<byte[], bool>(this.OnAudioData),
            new Action<byte[], bool>(this.OnMetadataData),
            new Action<byte[]>(this.OnEventData));
    }

    protected virtual void OnDoReceiveVideo(byte[] buffer, bool isRtcp)
    {
        if (buffer == null || buffer.Length == 0)
            return;

        // Whole payloads go to RawDataSink unchanged; isRtcp is not used on this path.
        RawDataSink.AddBytes(buffer, 0, buffer.Length);
    }

    protected virtual void OnAudioData(byte[] inbuffer, bool isRtcp)
    {
        if (inbuffer == null || inbuffer.Length == 0)
            return;

        // Header layout: a 4-byte length N read by BitConverter, then N bytes of codec name, then
        // codec settings text to the end. For example, N = 6 puts the name in bytes 4 to 9 and the
        // settings from byte 10 on.
        int formatIndex = BitConverter.ToInt32(Session.SoundPackage.SoundHeaderOfMetadata, 0);
        string strFormat = Encoding.UTF8.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4, formatIndex).Trim();
        RawSoundFrame oFrm = null;
        if (string.Compare(strFormat, EncodingFormats.BRTPAAC.ToString(), true) == 0)
        {
            string strAudioSpecConfing = Encoding.ASCII.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4 + formatIndex, Session.SoundPackage.SoundHeaderOfMetadata.Length - 4 - formatIndex);
            // Settings are looked up by key with '=' and ';' as separators. config is read as
            // hexadecimal, so 1210 becomes 4624, and a missing required key makes int.Parse throw.
            int audioObjectType = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int aacBiteRate = 0;
            // bitrate is optional: TryParse leaves 0 when it is absent or unreadable.
            int.TryParse(ConfigParser.ExtractValue(strAudioSpecConfing, "bitrate", new char[] { '=' }, new char[] { ';' }), out aacBiteRate);

            oFrm = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer), audioObjectType, indexDeltaLength, indexLength, sizeLength, aacBiteRate);
        }
        else if (string.Compare(strFormat, EncodingFormats.BG711u.ToString(), true) == 0)
        {
            byte[] temp = AudioDecoder.Call(inbuffer);
            // A null result means the decoder produced no output for this packet, so nothing is
            // forwarded.
            if (temp == null)
                return;
            oFrm = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(temp));
        }
        else if (string.Compare(strFormat, EncodingFormats.BG726.ToString(), true) == 0)
        {
            string strAudioSpecConfing = Encoding.ASCII.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4 + formatIndex, Session.SoundPackage.SoundHeaderOfMetadata.Length - 4 - formatIndex);
            // The settings text must be a whole number; it is scaled by 1000, so 32 becomes 32000,
            // and is passed with LSB1 bit order.
            oFrm = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer), int.Parse(strAudioSpecConfing)*1000,GBitOrder.LSB1);
        }
        else if (string.Compare(strFormat, EncodingFormats.BGSMAMR.ToString(), true) == 0)
        {
            oFrm = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer));
        }
        // The same frame goes to the static engine hook and then to the base sound hook.
        FrameProviderBase2.AddReceivedOrRecvedEngineCall(oFrm);
        base.AddReceivedOrRecievSoundEngineCall(oFrm);
    }

    protected virtual void OnMetadataData(byte[] buffer, bool isRtcp)
    {
    }

    protected virtual void OnEventData(byte[] buffer)
    {
    }
}
