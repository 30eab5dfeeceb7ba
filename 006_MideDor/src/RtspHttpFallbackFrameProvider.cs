/*
 * Connects to an RTSP camera in two stages: it first builds an RtspHttpSession on the address's
 * port, with "80" given as the fallback, and if that Connect returns false it builds an
 * RtspTcpRetrySession with "554" as the fallback port and returns that attempt's result.
 * RegisterCallbacks hands three handlers to whichever session was kept. Video packets are gathered
 * by a FrameSplitter, cut at H.264 start codes and pushed to FrameDecoder. Audio payloads become
 * sound frames chosen by the codec id stored in the session's AudioStreamInfo.CodecData.
 * ConnectStream must run before RegisterCallbacks, because the latter dereferences rtspSession.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Compro.Basic.RTP.Core;

/// <summary>
/// Базовый класс для провайдеров потоковой передачи
/// </summary>
public abstract class RtspHttpFallbackFrameProvider : RtspStreamProviderBase
{
    protected bool useHttpTunnel;
    protected RtspSessionBase rtspSession;
    protected bool useVideoChannel = true;
    protected bool useRtpOverTcp = true;
    protected bool useAudioChannel = true;
    protected FrameSplitter jpegAssembler = new FrameSplitter();
    protected G711Decoder g711Codec = new G711Decoder(RawG711UFrame.Granularity());

    public RtspHttpFallbackFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool ConnectStream()
    {
        RtspStreamType rtsp = RtspStreamType.None;
        // Audio is requested only when sound is on in the connection parameters; otherwise the
        // session asks for video only.
        if (conParams.IsSoundOn)
            rtsp = RtspStreamType.VideoAndAudio;
        else
            rtsp = RtspStreamType.VideoOnly;

        base.ConnectStream();
        // The splitter is reset on every connect, just as it is when an empty packet arrives.
        jpegAssembler.Reset();
        bool flag = false;

        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
        rtspSession = new RtspHttpSession(conParams.Login, conParams.Password, rtsp, Host, Port, Path, conParams.IsNarrow, useRtpOverTcp, useHttpTunnel,
            useVideoChannel, useAudioChannel, base.IsIpv6Allowed());
        // This result decides whether the TCP retry below runs.
        flag = rtspSession.Connect();

        if (flag == false)
        {
            Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            // The retry reads the same address again with "554" as its fallback, so only an
            // address without an explicit port changes ports here. ContentBase is rebuilt to
            // match.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            // The failed HTTP session is disconnected before it is replaced. The result of this
            // second attempt becomes the result of ConnectStream.
            try
            {
                rtspSession.Disconnect();
            }
            catch (Exception ex)
            {
                // Only the message is logged, so a failing Disconnect never stops the retry.
                Logger.Error(ex.Message);
            }
            rtspSession = new RtspTcpRetrySession(conParams.Login, conParams.Password, rtsp, Host, Port, Path, conParams.IsNarrow, useRtpOverTcp, useHttpTunnel,
            useVideoChannel, useAudioChannel, conParams.IsIpv6Enabled);
            flag = rtspSession.Connect();
        }
        return flag;
    }

    /// <summary>
    /// The null check makes repeated calls do nothing. If Disconnect throws, the field is still
    /// cleared before the exception is rethrown, so the next connect always builds a new session.
    /// </summary>
    protected override void DisconnectStream()
    {
        try
        {
            if (rtspSession != null)
            {
                rtspSession.Disconnect();
                rtspSession = null;
            }
        }
        catch (Exception)
        {
            rtspSession = null;
            throw;
        }
    }

    protected override void RegisterCallbacks()
    {
        rtspSession.SetCallbacks(OnVideoDataReceived, OnControlMessageReceived, OnKeepAliveReceived);
    }

    /// <summary>
    /// A null or empty packet resets the splitter and is dropped. Otherwise the packet and its flag
    /// are passed to the splitter unchanged.
    /// </summary>
    protected virtual void OnVideoDataReceived(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            jpegAssembler.Reset();
            return;
        }
        // Only a non-null result from AddPacket is processed; a null means no buffer is ready yet.
        byte[] obj = jpegAssembler.AddPacket(b, c);
        if (obj != null)
        {
            foreach (byte[] frame in FrameSplitter.Split(obj, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264)))
            {
                if (frame != null && frame.Length != 0)
                {
                    // FrameIndex is passed by ref, so the decoder's changes to it carry over to
                    // the next frame and the next packet.
                    FrameDecoder.PushData(frame, 0, frame.Length, StreamId, ref FrameIndex);
                }
            }
        }
    }

    /// <summary>
    /// Handles audio payloads. The codec is identified on every call from the session's CodecData
    /// rather than once per connection.
    /// </summary>
    protected virtual void OnControlMessageReceived(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;

        // CodecData starts with a 4-byte int, read in machine byte order, that gives the length of
        // the id. The UTF-8 id follows, and the parameter text runs to the end. For example, a
        // length of 3 followed by "AAC" makes the parameter text start at offset 7.
        int idLength = BitConverter.ToInt32(rtspSession.AudioStreamInfo.CodecData, 0);
        string id = System.Text.Encoding.UTF8.GetString(rtspSession.AudioStreamInfo.CodecData, 4, idLength).Trim();

        RawSoundFrame frame = null;
        // Ids are compared without regard to case against the enum names. An id that matches none
        // of them leaves frame null, and the payload is dropped below.
        if (string.Compare(id, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.ASCII.GetString(rtspSession.AudioStreamInfo.CodecData, 4 + idLength, rtspSession.AudioStreamInfo.CodecData.Length - 4 - idLength);

            // config is parsed as hexadecimal, so "config=1210" gives 0x1210 = 4624. A missing or
            // non-numeric config, SizeLength, IndexLength or IndexDeltaLength makes int.Parse
            // throw.
            int defsize = int.Parse(ConfigParser.ExtractValue(param, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelen = int.Parse(ConfigParser.ExtractValue(param, "SizeLength", new char[] { '=' }, new char[] { ';' }));

            int indexlen = int.Parse(ConfigParser.ExtractValue(param, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalen = int.Parse(ConfigParser.ExtractValue(param, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            // bitrate is optional: TryParse leaves it at 0 when the key is absent or not a number.
            int.TryParse(ConfigParser.ExtractValue(param, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            frame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b),
                                                 defsize, indexdeltalen, indexlen, sizelen, bitrate);
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {
            // G.711 payloads are decoded before framing, and a null result from the decoder drops
            // the payload.
            byte[] data = g711Codec.Decode(b);
            if (data == null)
                return;

            frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.G711a.ToString(), true) == 0)
        {
            byte[] data = g711Codec.Decode(b);
            if (data == null)
                return;
            frame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.ASCII.GetString(rtspSession.AudioStreamInfo.CodecData, 4 + idLength, rtspSession.AudioStreamInfo.CodecData.Length - 4 - idLength);
            // The whole parameter text is read as one integer and multiplied by 1000, so "32"
            // becomes 32000.
            frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(param) * 1000);
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
            frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));

        if (frame == null)
            return;

        // Every accepted frame goes through PrepareFrame before it is handed to the base sound
        // handler.
        FrameProviderBase2.PrepareFrame(frame);
        base.OnSoundFrame(frame);
    }

    protected virtual void OnKeepAliveReceived(byte[] b)
    {
        if (b == null || b.Length == 0)
            return;
    }
}
