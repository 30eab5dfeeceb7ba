/*
 * Connects to a camera by trying an RtpOverHttpAudioClient first. If its Start fails, the provider
 * logs an error, sets ContentBase to an rtsp URL and starts an RtspOverTcpClient2 with the same
 * settings. Once connected, SubscribeHandlers routes the client's callbacks to the virtual On*
 * methods. Video bytes go unchanged to RawDataSink, and audio bytes become a sound frame whose
 * type comes from the audio track's format data. Disconnect stops and drops whichever client ended
 * up in Client, so the rest of the class works the same whichever transport succeeded.
 */
using System;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.GallaDor.Basic.RTP;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using Gardalor.Frames.Video;
using System.IO;
using System.Web;

public abstract class RtpFallbackAudioProvider : RtpProviderBase
{
    /// <summary>
    /// Both clients built in Connect receive these same options, so a subclass that changes them
    /// affects the first attempt and the fallback alike.
    /// </summary>
    protected bool UseBasicAuth = false;
    protected IRtpConnection Client = null;
    protected bool UseRtcpReports = true;
    protected bool IsKeepAliveEnabled = true;
    protected bool UseRandomPorts = true;
    protected bool UseSessionKeepAlive = true;
    /// <summary>
    /// A single decoder per provider, reused for every PCMU packet.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtpFallbackAudioProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }
    protected override bool Connect()
    {
        // The session type starts from the sound flag and gains metadata when motion detection is
        // on; sound off with detection off stays VideoOnly.
        Core.NetworkStreamType nstSessionType = Core.NetworkStreamType.None;
        if (conParams.IsSoundOn)
        {
            nstSessionType = Core.NetworkStreamType.VideoAndAudio;
        }
        else
        {
            nstSessionType = Core.NetworkStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled)
        {
            if (nstSessionType == Core.NetworkStreamType.VideoAndAudio)
            {
                nstSessionType = Core.NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                nstSessionType = Core.NetworkStreamType.VideoAndMetadata;
            }
        }

        // The base connection step runs once, before either client is created.
        base.Connect();

        bool bResult = false;

        Client =
            new RtpOverHttpAudioClient(
            conParams.Login, 
            conParams.Password, 
            nstSessionType, 
            Host, 
            Port, 
            Path,
            conParams.IsNarrow,
            IsKeepAliveEnabled,
            UseBasicAuth,
            UseRtcpReports,
            UseSessionKeepAlive,
            UseRandomPorts,
            conParams.IsIpv6Enabled);

        // The HTTP transport is tried first, and its result decides whether the TCP fallback below
        // runs.
        bResult = Client.Start();

        if (!bResult)
        {
            // The logged message is a fixed string; only the fallback path writes it.
            Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            // The fallback client replaces the first one in Client, so handlers and later
            // Disconnect work on the TCP client.
            Client = 
                new RtspOverTcpClient2(
                    conParams.Login, 
                    conParams.Password, 
                    nstSessionType, 
                    Host, 
                    Port, 
                    Path, 
                    conParams.IsNarrow, 
                    IsKeepAliveEnabled, 
                    UseBasicAuth, 
                    UseRtcpReports, 
                    UseSessionKeepAlive, 
                    UseRandomPorts, 
                    conParams.IsIpv6Enabled);
            bResult = Client.Start();
        }

        // True when either transport started; false only when both Start calls returned false.
        return bResult;
    }
    protected override void Disconnect()
    {
		try
		{
            // Client is set to null on both the normal and the exception path, and the exception
            // from Stop is rethrown.
            if (Client != null) 
            { 
                Client.Stop();
                Client = null; 
            }
		}
		catch (Exception)
		{
            Client = null;
            throw;
		}            
    }

    protected override void SubscribeHandlers()
    {
        Client.SetHandlers(
        new Action<byte[], bool>(OnVideoFrame),
        new Action<byte[], bool>(OnAudioFrame),
        new Action<byte[], bool>(OnMetadataFrame),
        new Action<byte[]>(OnControlFrame));
    }
    protected virtual void OnVideoFrame(byte[] b, bool c)
    {
        // Null and empty packets are dropped before the write.
        if (b == null || b.Length == 0) { return; }
        RawDataSink.Write(b, 0, b.Length);
    }
    protected virtual void OnAudioFrame(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) { return; }

        // The first 4 bytes give the length of the media type name that follows; the rest of
        // FormatData after the name is the parameter text.
        int iLen = BitConverter.ToInt32(Client.AudioTrack.FormatData, 0);
        string strMediaType = System.Text.Encoding.UTF8.GetString(Client.AudioTrack.FormatData, 4, iLen).Trim();

        RawSoundFrame rsfAudioFrame = null;

        if (string.Compare(strMediaType, EncodingFormats.AAC_LC.ToString(), true) == 0)
        {
            // The parameter text starts right after the name; with a name length of 6, that is
            // index 10, with Length - 10 bytes.
            string strFmtp = System.Text.Encoding.ASCII.GetString(
                Client.AudioTrack.FormatData, 
                4 + iLen, 
                Client.AudioTrack.FormatData.Length - 4 - iLen);

            // The config value is parsed as hexadecimal.
            int iConfig = int.Parse(ConfigParser.ExtractValue(
                strFmtp, 
                "config", 
                new char[] { '=' }, 
                new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);

            int iIndexDeltaFieldLen = int.Parse(ConfigParser.ExtractValue(
                strFmtp, 
                "IndexDeltaLength", 
                new char[] { '=' }, 
                new char[] { ';' }));

            int iIndexFieldLen = int.Parse(ConfigParser.ExtractValue(
                strFmtp, 
                "IndexLength", 
                new char[] { '=' }, 
                new char[] { ';' }));

            int iSizeLen = int.Parse(ConfigParser.ExtractValue(
                strFmtp, 
                "SizeLength", 
                new char[] { '=' }, 
                new char[] { ';' }));

            // A bitrate that does not parse leaves 0 instead of throwing.
            int iBitRate = 0;
            int.TryParse(ConfigParser.ExtractValue(
                strFmtp, 
                "bitrate", 
                new char[] { '=' }, 
                new char[] { ';' }), out iBitRate);

            rsfAudioFrame = new RawRTPAACFrame(
                ReferencedBytes.CreateReferencedBytesFrom(b), 
                iConfig, 
                iIndexDeltaFieldLen,
                iIndexFieldLen,
                iSizeLen,
                iBitRate);
        }

        if (string.Compare(strMediaType, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            // A null result from the decoder drops the packet without pushing a frame.
            byte[] byLinearData = AudioDecoder.Decode(b);
            if (byLinearData == null) { return; }
            rsfAudioFrame = new RawG711UFrame(
                ReferencedBytes.CreateReferencedBytesFrom(byLinearData));
        }

        if (string.Compare(strMediaType, EncodingFormats.G726.ToString(), true) == 0)
        {
            string strFmtp = System.Text.Encoding.ASCII.GetString(
                Client.AudioTrack.FormatData,
                4 + iLen,
                Client.AudioTrack.FormatData.Length - 4 - iLen);

            // For example, parameter text "24" gives a rate of 24000.
            int iBiteRate = int.Parse(strFmtp) * 1000;
            rsfAudioFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), iBiteRate, GBitOrder.Straight_order);
        }

        if (string.Compare(strMediaType, EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            rsfAudioFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // The frame is processed first and then pushed to consumers through the base class.
        FrameProviderBase2.ProcessFrame(rsfAudioFrame);
        base.PushFrame(rsfAudioFrame);
    }
    protected virtual void OnMetadataFrame(byte[] b, bool c)
    {
    }
    protected virtual void OnControlFrame(byte[] b)
    {
    }
}
