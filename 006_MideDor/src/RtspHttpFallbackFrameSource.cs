/*
 * Connects to a camera with an RtspHttpConnection2 first and, if that attempt fails, retries with
 * an RTSPConnector_UDPTransport. Each attempt has its own default port. Video payloads go whole to
 * payloadReceiver instead of being split. Audio is wrapped in a frame type chosen by a format name
 * read from the connection's UDP client message buffer. SubscribeFrames needs the Connection left
 * by a successful ConnectStream, and CloseConnection drops that Connection even when stopping
 * fails.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Web;

using MideDor.DevCon.Compro.Basic.RTP.Core;
using Basic.Deprecated;
using Basic.Utils.Network;

using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public abstract class RtspHttpFallbackFrameSource : RtspMjpegFrameProviderBase
{
    /// <summary>
    /// Passed unchanged to whichever connection ConnectStream builds; nothing here sets it, so it
    /// defaults to false.
    /// </summary>
    protected bool UseTcpInterleaved;
    protected RtspConnectionBase Connection;

    /// <summary>
    /// These flags go to both connection constructors, so they must be set before ConnectStream
    /// runs.
    /// </summary>
    protected bool EnableRtcp = true;
    protected bool EnableVideo = true;
    protected bool EnableReconnect = true;

    /// <summary>
    /// A single decoder instance serves every G711U message; a null result from Decompress drops
    /// that message.
    /// </summary>
    protected G711Decoder G711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspHttpFallbackFrameSource(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams) { }

    protected override bool ConnectStream()
    {
        RtspStreamType type = RtspStreamType.None;
        if (conParams.IsSoundOn) type = RtspStreamType.VideoAndAudio;
        else type = RtspStreamType.VideoOnly;

        // Base setup runs first and its result is ignored; only the two connection attempts decide
        // what is returned.
        base.ConnectStream();

        // The first attempt uses the port part of the address, or "80" if there is none, and takes
        // its IPv6 setting from base.IsIpv6Allowed().
        Port = int.Parse(NetworkAddressHelper.Part(conParams.Address, AddressPart.BasePort, "80"));
        ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
        Connection = new RtspHttpConnection2(conParams.Login, conParams.Password, type, Host, Port, Path, conParams.IsNarrow, EnableRtcp, UseTcpInterleaved, EnableVideo, EnableReconnect, base.IsIpv6Allowed());
        bool result = Connection.ThreadableCallback_EstablishConnection();
        // The retry recomputes the port with default "554" and takes IPv6 from
        // conParams.IsIpv6Enabled. If the address names a port, both attempts use it; otherwise
        // they go to 80, then 554.
        if (!result)
        {
            Logger.ShowDebugMessage_Ex2("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            Port = int.Parse(NetworkAddressHelper.Part(conParams.Address, AddressPart.BasePort, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            Connection = new RTSPConnector_UDPTransport(conParams.Login, conParams.Password, type, Host, Port, Path, conParams.IsNarrow, EnableRtcp, UseTcpInterleaved, EnableVideo, EnableReconnect, conParams.IsIpv6Enabled);
            result = Connection.ThreadableCallback_EstablishConnection();
        }
        // There is no catch here, so a parse or connect exception reaches the caller instead of
        // becoming false.
        return result;
    }

    protected override void CloseConnection()
    {
        try
        {
            if (Connection != null)
            {
                Connection.StopViewing();
                Connection = null;
            }
        }
        catch (System.Exception)
        {
            // Clearing before rethrowing means a later close skips StopViewing, because of the
            // null check above.
            Connection = null;
            throw;
        }
    }

    protected override void SubscribeFrames()
    {
        // Registers the video, audio and metadata handlers on the Connection chosen in
        // ConnectStream.
        Connection.ThreadableCallback_StartCallbackCyclicReceiving(EncodedVideoFrameReceivedSucsessfully_Rtp, OnAudioDataReceived, OnMetadataReceived);
    }

    protected virtual void EncodedVideoFrameReceivedSucsessfully_Rtp(byte[] videoMessageBytes, bool isCritical)
    {
        if (videoMessageBytes == null) return;
        if (videoMessageBytes.Length == 0) return;
        // The whole payload goes in one call, starting at offset 0 and covering its full length.
        payloadReceiver.DispatchReceivedImage(videoMessageBytes, 0, videoMessageBytes.Length);
    }

    /// <summary>
    /// Принимает звук.
    /// </summary>
    /// <param name="audioMessageBytes">Тело сообщения, без указания длины, соответственно вдлину сообщения придется определять из посылки UDP.</param>
    /// <param name="isCritical">Сообщение аудио всегда некритично.</param>
    protected virtual void OnAudioDataReceived(byte[] audioMessageBytes, bool isCritical)
    {
        if (audioMessageBytes == null) return;
        if (audioMessageBytes.Length == 0) return;
        // The buffer holds a 4-byte length, a format name of that length, then format-specific
        // text; a buffer too short for the length drops the message.
        if (Connection._transportConnector_udp._clientMessageBuffer == null || Connection._transportConnector_udp._clientMessageBuffer.Length < 4) return;
        int formatLength = BitConverter.ToInt32(Connection._transportConnector_udp._clientMessageBuffer, 0);
        // A length that is negative or runs past the buffer drops the message; for example, a
        // 12-byte buffer allows at most 8.
        if (formatLength < 0 || formatLength > Connection._transportConnector_udp._clientMessageBuffer.Length - 4) return;
        string format = System.Text.Encoding.UTF8.GetString(Connection._transportConnector_udp._clientMessageBuffer, 4, formatLength).Trim();
        RawSoundFrame soundFrame = null;
        if (string.Compare(format, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
        {
            // Text after the name is read as ASCII key=value pairs separated by semicolons.
            string audioDeviceProperties = System.Text.Encoding.ASCII.GetString(Connection._transportConnector_udp._clientMessageBuffer, 4 + formatLength, Connection._transportConnector_udp._clientMessageBuffer.Length - 4 - formatLength);
            // config is read as hex and the other lengths as decimal; a missing key makes
            // int.Parse throw, while a missing bitrate leaves 0.
            int configLength = int.Parse(ConfigParser.ExtractValue(audioDeviceProperties, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(audioDeviceProperties, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(audioDeviceProperties, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(audioDeviceProperties, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(audioDeviceProperties, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(audioMessageBytes), configLength, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(format, EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] u2l = G711Decoder.Decompress(audioMessageBytes);
            if (u2l == null) return;
            soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(u2l));
        }
        else if (string.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
        {
            // For G726 the text after the name is kbps, so "40" becomes 40000.
            string kbps = System.Text.Encoding.ASCII.GetString(Connection._transportConnector_udp._clientMessageBuffer, 4 + formatLength, Connection._transportConnector_udp._clientMessageBuffer.Length - 4 - formatLength);
            soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(audioMessageBytes), int.Parse(kbps) * 1000, GBitOrder.LSB2MSB);
        }
        else if (string.Compare(format, EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(audioMessageBytes));
        }
        // The frame is passed to ProcessTransportMessage before FrameReceivedSuccessfully.
        FrameProviderBase2.ProcessTransportMessage(soundFrame);
        base.FrameReceivedSuccessfully(soundFrame);
    }

    /// <summary>
    /// Metadata is ignored unless a derived class overrides this.
    /// </summary>
    protected virtual void OnMetadataReceived(byte[] metadata)
    {
    }
}
