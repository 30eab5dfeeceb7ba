/*
 * Connects over RTSP with a single RtspTcpSession whose Connect result is returned, using "554" as
 * the fallback port. Video packets are fed whole into the inherited MjpegFrameAssembler, which
 * reports finished frames through OnMjpegFrameReceived. Audio payloads become sound frames chosen
 * by the codec id in AudioStreamInfo.CodecData; AAC, G711u, G726 and AMR are handled and any other
 * id is dropped. ConnectStream must create the session before RegisterCallbacks uses it.
 */
using System;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Compro.Basic.RTP.Core;

/// <summary>
/// Базовый класс для провайдеров потоковой передачи
/// </summary>
public abstract class RtspTcpFrameProvider : RtspMjpegFrameProviderBase
{
    protected bool useHttpTunnel;
    protected RtspSessionBase rtspSession;
    protected bool useVideoChannel = true;
    protected bool useRtpOverTcp = true;
    protected bool useAudioChannel = true;        
    protected G711Decoder g711Codec = new G711Decoder(RawG711UFrame.Granularity());
    
    public RtspTcpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
            
    protected override bool ConnectStream()
    {
        RtspStreamType rtsp = RtspStreamType.None;
        // Audio is requested only when sound is on; otherwise the session asks for video only.
        if (conParams.IsSoundOn)
            rtsp = RtspStreamType.VideoAndAudio;
        else
            rtsp = RtspStreamType.VideoOnly;
        
        base.ConnectStream();
        // int.Parse throws if the port part is not numeric. ContentBase is then built from the
        // same host, port and path.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));            
        ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
                    
        rtspSession = new RtspTcpSession(conParams.Login, conParams.Password, rtsp, Host, Port, Path, conParams.IsNarrow, useRtpOverTcp, useHttpTunnel, 
            useVideoChannel, useAudioChannel, conParams.IsIpv6Enabled);
        return rtspSession.Connect();
    }        

    /// <summary>
    /// The null check makes repeated calls do nothing. The field is cleared even when Disconnect
    /// throws, and the exception is rethrown to the caller.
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
        // The session must already exist, so this throws if ConnectStream has not run or a
        // disconnect has cleared the field.
        rtspSession.SetCallbacks(OnVideoDataReceived, OnControlMessageReceived, OnKeepAliveReceived);
    }          

    protected virtual void OnVideoDataReceived(byte[] b, bool c)
    {            
        if (b == null || b.Length == 0)            
            return;            
        // Null or empty packets are ignored. Every other packet goes to the assembler in full, and
        // assembled frames come back through the base class's frame handler.
        payloadReceiver.PushData(b, 0, b.Length);            
    }

    protected virtual void OnControlMessageReceived(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;
        
        // CodecData holds a 4-byte int giving the id length, then the UTF-8 id, then the parameter
        // text up to the end of the array. For example, a length of 4 with "G726" puts the
        // parameters at offset 8.
        int idLength = BitConverter.ToInt32(rtspSession.AudioStreamInfo.CodecData, 0);
        string id = System.Text.Encoding.UTF8.GetString(rtspSession.AudioStreamInfo.CodecData, 4, idLength).Trim();

        RawSoundFrame frame = null;
        // Ids are matched without regard to case. An unmatched id leaves frame null, and the
        // payload is dropped below.
        if (string.Compare(id, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.UTF8.GetString(rtspSession.AudioStreamInfo.CodecData, 4 + idLength, rtspSession.AudioStreamInfo.CodecData.Length - 4 - idLength);

            // config is read as hexadecimal, so "0f" gives 15. A missing value for any of these
            // four keys makes int.Parse throw. bitrate falls back to 0 through TryParse.
            int defsize = int.Parse(ConfigParser.ExtractValue(param, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelen = int.Parse(ConfigParser.ExtractValue(param, "SizeLength", new char[] { '=' }, new char[] { ';' }));

            int indexlen = int.Parse(ConfigParser.ExtractValue(param, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalen = int.Parse(ConfigParser.ExtractValue(param, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(param, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            frame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b),
                                                 defsize, indexdeltalen, indexlen, sizelen, bitrate);
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {                
            // G.711u payloads are decoded first, and a null decoder result drops the payload.
            byte[] data = g711Codec.Decode(b);
            if (data == null)
                return;
            
            frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(data));                
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.UTF8.GetString(rtspSession.AudioStreamInfo.CodecData, 4 + idLength, rtspSession.AudioStreamInfo.CodecData.Length - 4 - idLength);
            // The parameter text is read as one integer and multiplied by 1000, so "24" becomes
            // 24000.
            frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(param) * 1000);
        }
        else if (string.Compare(id, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
            frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));            

        if (frame == null)
            return;

        // The frame is prepared before it is handed to the base sound handler.
        FrameProviderBase2.PrepareFrame(frame);
        base.OnSoundFrame(frame);
    }

    protected virtual void OnKeepAliveReceived(byte[] b)
    {
        if (b == null || b.Length == 0)
            return;            
    }
}
