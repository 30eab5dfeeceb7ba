/*
 * Provides an abstract H.264 camera source that connects only through an HttpTunnelSession and
 * reassembles video itself. Connect first lets ObdalixRTPH264Client reset the stream identity,
 * then opens the session; any exception is logged and turned into a false result. After Connect,
 * RegisterFrameCallbacks sends the session's data to the handlers here. Video packets are split on
 * H.264 start codes and fed to the inherited Receiver, which passes completed frames to
 * OnH264Frame. Audio is mapped to a sound frame type by the codec name in the session's sound
 * header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

public abstract class HttpOnlyCameraSource : ObdalixRTPH264Client
{
    /// <summary>
    /// Passed unchanged to the session constructor together with the Allow flags below; nothing
    /// here changes them.
    /// </summary>
    protected bool IsStarted;
    protected CameraSessionBase Session;
    protected bool AllowRtpOverTcp = true;
    protected bool AllowMulticast = true;
    protected bool AllowUdp = true;
    protected bool AllowRtpOverHttp = true;
    /// <summary>
    /// One decoder per instance, sized by the G.711 µ-law frame granularity and used only by the
    /// BG711u branch.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public HttpOnlyCameraSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        // Sound on gives VideoAndAudio and sound off gives VideoOnly; motion detection adds
        // metadata, so sound on with detection gives the combined three-part type.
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

        // Resets StreamId, ChannelId and both counters in ObdalixRTPH264Client; that call always
        // returns true, so its result is ignored.
        base.Connect();
        try
        {
            Session = new HttpTunnelSession(conParams.Login, conParams.Password, eType, Host, Port, Path, conParams.IsNarrow, AllowMulticast, IsStarted, AllowRtpOverTcp, AllowRtpOverHttp, AllowUdp, conParams.IsIpv6Enabled);
            return Session.ServerConnInitialization();
        }
        catch (Exception ex)
        {
            // An exception from creating or initialising the session is logged with its full text
            // and reported as a failed connect instead of propagating.
            Logger.ShowAlertWithoutPush(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }            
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
            // Session keeps its reference when StopVideoReceiving throws; the exception is
            // rethrown unchanged.
            throw;
        }
    }

    protected override void RegisterFrameCallbacks()
    {
        // Must follow a successful Connect, since Session is used; the handlers are passed in
        // video, audio, metadata, event order.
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
        // The packet is split at H.264 start codes and each piece goes to Receiver in order. Only
        // the last piece carries the caller's isRtcp flag, so three pieces are sent as false,
        // false, isRtcp. FrameIndex is passed by reference, so Receiver can advance it across
        // calls.
        List<byte[]> vframes = FrameAssembler6.SliceReceivedPackage(buffer, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (vframes.Count > 0)
        {
            for (int i = 0; i < vframes.Count - 1; i++)
                Receiver.AddBytes(vframes[i], 0, vframes[i].Length, false, StreamId, ref FrameIndex);
            Receiver.AddBytes(vframes[vframes.Count - 1], 0, vframes[vframes.Count - 1].Length, isRtcp, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnAudioData(byte[] inbuffer, bool isRtcp)
    {
        if (inbuffer == null || inbuffer.Length == 0)
            return;
        // Header layout: a 4-byte name length N, then N bytes of codec name, then the codec
        // settings text up to the end.
        int formatIndex = BitConverter.ToInt32(Session.SoundPackage.SoundHeaderOfMetadata, 0);
        string strFormat = Encoding.UTF8.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4, formatIndex).Trim();
        RawSoundFrame oFrm = null;
        if (string.Compare(strFormat, EncodingFormats.BRTPAAC.ToString(), true) == 0)
        {
            string strAudioSpecConfing = Encoding.ASCII.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4 + formatIndex, Session.SoundPackage.SoundHeaderOfMetadata.Length - 4 - formatIndex);
            // Keys are found with '=' and ';' as separators; config is hexadecimal, so 1210 gives
            // 4624, and a missing required key makes int.Parse throw.
            int audioObjectType = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strAudioSpecConfing, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int aacBiteRate = 0;
            // bitrate is optional; TryParse leaves 0 when it is missing or unreadable.
            int.TryParse(ConfigParser.ExtractValue(strAudioSpecConfing, "bitrate", new char[] { '=' }, new char[] { ';' }), out aacBiteRate);
            oFrm = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer), audioObjectType, indexDeltaLength, indexLength, sizeLength, aacBiteRate);
        }
        else if (string.Compare(strFormat, EncodingFormats.BG711u.ToString(), true) == 0)
        {
            byte[] temp = AudioDecoder.Call(inbuffer);
            // A null result means the decoder produced no output for this packet, so the method
            // returns without forwarding anything.
            if (temp == null)
                return;
            oFrm = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(temp));
        }
        else if (string.Compare(strFormat, EncodingFormats.BG726.ToString(), true) == 0)
        {
            string strAudioSpecConfing = Encoding.ASCII.GetString(Session.SoundPackage.SoundHeaderOfMetadata, 4 + formatIndex, Session.SoundPackage.SoundHeaderOfMetadata.Length - 4 - formatIndex);
            // The settings text is parsed as a whole number and multiplied by 1000, so 32 becomes
            // 32000.
            oFrm = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer), int.Parse(strAudioSpecConfing)*1000,GBitOrder.LSB1);
        }
        else if (string.Compare(strFormat, EncodingFormats.BGSMAMR.ToString(), true) == 0)
        {
            oFrm = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(inbuffer));
        }
        
        // The frame goes to the static engine hook and then to the base sound hook.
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
