/*
 * Three abstract camera stream receivers open an RTSP-family client session, start it with video
 * and audio callbacks, and turn the payloads it delivers into frames pushed to the provider base.
 * VideoStreamBase2 resets a frame dispatcher and the stream counters on Connect and forwards each
 * H.264 frame the dispatcher completes; CameraSoundStreamBase builds on it, cutting each video
 * payload at start codes before feeding the dispatcher. HttpThenTcpStreamBase and
 * RtspTcpStreamBase instead write raw video bytes to RawDataSink, and HttpThenTcpStreamBase falls
 * back from RTP over HTTP to RTP over TCP. All three subclasses decode audio the same way, picking
 * a frame type from the codec name stored in the audio track's subtype data. Connect must succeed
 * before StartReceiving, because StartReceiving uses the client that Connect creates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Threading;

using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.StreamListener.FactoryStreamListeners;
using Gardalor.Frames.ProvidingFrames;
using Basic;
using Basic.Core;
using Basic.Utils;
using Basic.Utils.Network;
using Basic.RTSP.Messages;
using Gardalor.RealTimeFrameProviding.StreamListener;
using Basic.Deprecated;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding.StreamListenerUtils;

using MideDor.DevCon.Melradex.Basic.RTP.Core;



public abstract class VideoStreamBase2 : FrameProviderBase2
{
    /// <summary>
    /// Collects video data chunks into H.264 frames; the constructor wires its handler so every
    /// frame it finishes reaches OnH264Frame.
    /// </summary>
    protected FrameDispatcher8 Dispatcher = new FrameDispatcher8();
    public VideoStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Dispatcher.FrameReceived = new FrameDispatcher8.H264FrameHandler(this.OnH264Frame);
    }


    /// <summary>
    /// Runs the shared frame preparation before pushing, so each dispatched frame goes through the
    /// same path as the audio frames in the subclasses.
    /// </summary>
    protected void OnH264Frame(RawH264Frame b)
    {
        FrameProviderBase2.PrepareFrame(b);
        base.PushVideoFrame(b);
    }        
    /// <summary>
    /// Resets the dispatcher first so partial data from an earlier session is not joined to the new
    /// one, then gives the stream and channel fresh ids with counters at zero; no network work
    /// happens here, so it returns true unconditionally.
    /// </summary>
    override protected bool Connect()
    {
        Dispatcher.Reset();
        StreamId = Guid.NewGuid();
        FrameIndex = 0;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }
}

public abstract class CameraSoundStreamBase : VideoStreamBase2
{
    /// <summary>
    /// Created in Connect and set back to null in Disconnect; StartReceiving and OnAudioData both
    /// read it.
    /// </summary>
    private RtspClient6 RtspClient;
    /// <summary>
    /// Последний проверенный фрейм
    /// </summary>
    private int _packetCount;
    /// <summary>
    /// Позиция последнего проверенного фрейма
    /// </summary>
    private Int64 _lastFrameIndex;
    /// <summary>
    /// Built with the μ-law frame granularity; when Decode returns null the audio payload is
    /// dropped without pushing a frame.
    /// </summary>
    protected G711Decoder G711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public CameraSoundStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }
    /// <summary>
    /// Calls the base first so the dispatcher and ids are reset before the new session exists; the
    /// client asks for audio only when sound is enabled, and any exception while building or
    /// connecting is logged and reported as false.
    /// </summary>
    override protected bool Connect()
    {
        base.Connect();

        try
        {
            if (conParams.IsSoundOn)
                RtspClient = new RtspSessionClient(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoAndAudio,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                RtspClient = new RtspSessionClient(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoOnly,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);


            return this.RtspClient.Connect();
        }
        catch (Exception e)
        {
            Logger.LogError(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }
    /// <summary>
    /// Closes and clears the client so a second call does nothing; if Close throws, the field keeps
    /// the client and the exception propagates to the caller.
    /// </summary>
    override protected void Disconnect()
    {
        try
        {
            if (this.RtspClient != null)
            {
                RtspClient.Close();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
    /// <summary>
    /// The client passes each video and audio payload to these callbacks; the second callback
    /// argument is the flag that OnVideoData forwards to the dispatcher.
    /// </summary>
    override protected void StartReceiving()
    {
        this.RtspClient.Start(OnVideoData, OnAudioData);
    }
    /// <summary>
    /// Each payload is split at the start codes that VideoStreamFormats.MpegTS maps to, and the
    /// pieces go to the dispatcher in order; FrameIndex is passed by reference, so the dispatcher
    /// may advance it.
    /// </summary>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;
        // The packet counter restarts whenever FrameIndex has moved since the last payload: if
        // FrameIndex goes from 4 to 5, the count drops to 0 and the increment below makes it 1.
        if (_lastFrameIndex != FrameIndex)
        {
            _lastFrameIndex = FrameIndex;
            _packetCount = 0;
        }
        _packetCount ++;
        List<byte[]> v = FrameSplitter5.Split(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MpegTS));
        // An empty split result dispatches nothing; otherwise every piece but the last is sent
        // with false and only the last carries the callback flag, so a payload split into three
        // pieces makes two calls with false and one with c.
        if (v.Count > 0)
        {
            for (int i = 0; i < v.Count - 1; i++)
            {
                Dispatcher.ProcessData(v[i], 0, v[i].Length, false, StreamId, ref FrameIndex);
            }
            Dispatcher.ProcessData(v[v.Count - 1], 0, v[v.Count - 1].Length, 
                c,
                StreamId, ref FrameIndex);
        }
        

    }
    /// <summary>
    /// The subtype data starts with a 4-byte length in the platform's byte order, then that many
    /// bytes of codec name, then a parameter string; if the length reads as 3, bytes 4 to 6 are the
    /// name and the parameters start at byte 7.
    /// </summary>
    protected virtual void OnAudioData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;

        Int32 SubtypeKeySize = BitConverter.ToInt32(RtspClient.AudioTrack.SubtypeData, 0);
        String SubtypeKey = System.Text.Encoding.UTF8.GetString(RtspClient.AudioTrack.SubtypeData, 4, SubtypeKeySize).Trim();

        RawSoundFrame v = null;
        // Codec names are matched against the enum names ignoring case; the first match decides
        // the frame type.
        if (String.Compare(SubtypeKey, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            // The config value is read as hexadecimal while the length fields are decimal; bitrate
            // uses TryParse, so an absent or unparsable value leaves it at 0 instead of throwing.
            int Config = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int IndexLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(aSubtypeParams, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            v = new RawRTPAACFrame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        Config, IndexDeltaLength, IndexLength, SizeLength, bitrate
                        );
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            // PCMU is the only branch that decodes before building a frame; the other codecs wrap
            // the received bytes unchanged.
            byte[] arr = G711Decoder.Decode(b);
            if (arr == null) return;
            v = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(arr));
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.G726.ToString(), true) == 0)
        {
            // For G726 the whole parameter string is parsed as one integer and scaled by 1000, so
            // "32" gives 32000.
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            v = new RawG726Frame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        int.Parse(aSubtypeParams) * 1000,
                        GBitOrder.Forward);
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.AMR.ToString(), true) == 0)
        {
            v = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        // If no codec name matches, v is still null when it reaches these calls.
        FrameProviderBase2.PrepareFrame(v);
        base.PushSoundFrame(v);
    }
}

/// <summary>
/// Like RtspTcpStreamBase, but Connect first tries RTP over HTTP on the address port and, if that
/// fails, retries with RTP over TCP on port 554.
/// </summary>
public abstract class HttpThenTcpStreamBase : StreamReceiverRawRTSPRTPH264
{
    protected RtspClient6 RtspClient;
    protected G711Decoder G711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public HttpThenTcpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    /// <summary>
    /// Resets the stream ids and counters itself instead of calling a base Connect.
    /// </summary>
    override protected bool Connect()
    {
        StreamId = Guid.NewGuid();
        FrameIndex = 0L;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0L;

        bool isSuccess = false;

        try
        {
            // The port is taken from the configured address, with "80" passed as the fallback
            // value.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            if (conParams.IsSoundOn)
                RtspClient = new RtpOverHttpClient(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoAndAudio,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                RtspClient = new RtpOverHttpClient(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoOnly,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);

            isSuccess = this.RtspClient.Connect();
        }
        catch (Exception e)
        {
            // A failure here is only logged; isSuccess stays false, which sends control into the
            // TCP fallback below.
            Logger.LogException(e, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        // Reached both when the HTTP client's Connect returns false and when it throws.
        if (!isSuccess)
        {
            try
            {
                if (this.RtspClient != null)
                {
                    RtspClient.Close();
                    RtspClient = null;
                }
            }
            catch (Exception e)
            {
                // Errors while closing the failed HTTP client are only logged, so the TCP attempt
                // still runs.
                Logger.LogError(e.Message);
            }


            // Port is overwritten and keeps 554 after Connect returns, whatever the address
            // specified.
            Port = 554;
            if (conParams.IsSoundOn)
                RtspClient = new RtpOverTcpClient2(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoAndAudio,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                RtspClient = new RtpOverTcpClient2(conParams.Login, 
                    conParams.Password,
                    RtspStreamType.VideoOnly,
                    Host,
                    Port,
                    Path,
                    conParams.IsNarrow, conParams.IsIpv6Enabled);

            // This second attempt has no try block, so an exception from the TCP client propagates
            // out of Connect.
            isSuccess = this.RtspClient.Connect();
        }

        return isSuccess;
    }
    /// <summary>
    /// Clears the field even when Close throws, then rethrows, so a later Connect never sees a
    /// half-closed client.
    /// </summary>
    override protected void Disconnect()
    {
        try
        {
            if (this.RtspClient != null)
            {
                RtspClient.Close();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            this.RtspClient = null;
            throw;
        }
    }
    override protected void StartReceiving()
    {
        this.RtspClient.Start(OnVideoData, OnAudioData);
    }
    /// <summary>
    /// The payload goes to RawDataSink unchanged; the callback flag is not used.
    /// </summary>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;
        RawDataSink.Write(b, 0, b.Length);
    }
    /// <summary>
    /// Decodes audio exactly as CameraSoundStreamBase.OnAudioData does.
    /// </summary>
    protected virtual void OnAudioData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;

        Int32 SubtypeKeySize = BitConverter.ToInt32(RtspClient.AudioTrack.SubtypeData, 0);
        String SubtypeKey = System.Text.Encoding.UTF8.GetString(RtspClient.AudioTrack.SubtypeData, 4, SubtypeKeySize).Trim();

        RawSoundFrame v = null;
        if (String.Compare(SubtypeKey, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            int Config = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int IndexLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(aSubtypeParams, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            v = new RawRTPAACFrame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        Config, IndexDeltaLength, IndexLength, SizeLength, bitrate
                        );
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            byte[] arr = G711Decoder.Decode(b);
            if (arr == null) return;
            v = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(arr));
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.G726.ToString(), true) == 0)
        {
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            v = new RawG726Frame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        int.Parse(aSubtypeParams) * 1000,
                        GBitOrder.Forward);
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.AMR.ToString(), true) == 0)
        {
            v = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }            
        FrameProviderBase2.PrepareFrame(v);
        base.PushSoundFrame(v);
    }
}
/// <summary>
/// Connects with RTP over TCP on the configured Port in a single attempt; unlike the other two
/// classes, Connect catches nothing, so connection errors propagate to the caller.
/// </summary>
public abstract class RtspTcpStreamBase : StreamReceiverRawRTSPRTPH264
{
    protected RtspClient6 RtspClient;
    protected G711Decoder G711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public RtspTcpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {            
    }

    override protected bool Connect()
    {
        // The base result is ignored; only the client's Connect decides the return value.
        base.Connect();
        if (conParams.IsSoundOn)
            RtspClient = new RtpOverTcpClient2(conParams.Login, 
                conParams.Password,
                RtspStreamType.VideoAndAudio,
                Host,
                Port,
                Path,
                conParams.IsNarrow, conParams.IsIpv6Enabled);
        else
            RtspClient = new RtpOverTcpClient2(conParams.Login, 
                conParams.Password,
                RtspStreamType.VideoOnly,
                Host,
                Port,
                Path,
                conParams.IsNarrow, conParams.IsIpv6Enabled);


        return this.RtspClient.Connect();
    }
    /// <summary>
    /// Same close-and-clear rule as HttpThenTcpStreamBase: the field is null after this method even
    /// if Close throws.
    /// </summary>
    override protected void Disconnect()
    {
        try
        {
            if (this.RtspClient != null)
            {
                RtspClient.Close();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            this.RtspClient = null;
            throw;
        }
    }
    override protected void StartReceiving()
    {
        this.RtspClient.Start(OnVideoData, OnAudioData);
    }
    /// <summary>
    /// Raw video bytes go straight to RawDataSink; nothing here splits them or uses the flag.
    /// </summary>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;
        RawDataSink.Write(b, 0, b.Length);
    }
    /// <summary>
    /// Same subtype layout and codec selection as the other two OnAudioData methods; a missing or
    /// short subtype buffer makes the reads at its start throw.
    /// </summary>
    protected virtual void OnAudioData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0) return;

        Int32 SubtypeKeySize = BitConverter.ToInt32(RtspClient.AudioTrack.SubtypeData, 0);
        String SubtypeKey = System.Text.Encoding.UTF8.GetString(RtspClient.AudioTrack.SubtypeData, 4, SubtypeKeySize).Trim();

        RawSoundFrame v = null;
        if (String.Compare(SubtypeKey, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            int Config = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int IndexLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(aSubtypeParams, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(aSubtypeParams, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            v = new RawRTPAACFrame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        Config, IndexDeltaLength, IndexLength, SizeLength, bitrate
                        );
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            byte[] arr = G711Decoder.Decode(b);
            if (arr == null) return;
            v = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(arr));
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.G726.ToString(), true) == 0)
        {
            string aSubtypeParams = System.Text.Encoding.ASCII.GetString(RtspClient.AudioTrack.SubtypeData, 4 + SubtypeKeySize, RtspClient.AudioTrack.SubtypeData.Length - 4 - SubtypeKeySize);
            v = new RawG726Frame(
                        ReferencedBytes.CreateReferencedBytesFrom(b),
                        int.Parse(aSubtypeParams) * 1000,
                        GBitOrder.Forward);
        }
        else if (String.Compare(SubtypeKey, EncodingFormats.AMR.ToString(), true) == 0)
        {
            v = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        FrameProviderBase2.PrepareFrame(v);
        base.PushSoundFrame(v);
    }
}
