/*
 * Two abstract RTSP-based providers receive video and audio payloads and turn them into frames.
 * Each one opens a client in OpenStream, and PlaybackLoop then hands that client two callbacks.
 * Video bytes are split on H.264 start codes and fed to the inherited depacketizer. Audio bytes
 * are wrapped in a sound frame picked by the codec name in the client's audio config.
 * RtpOverHttpStream connects once with TcpRtspVideoSource. RtpStreamWithTcpFallback first tries
 * RtspTunnelFrameClient and, if that fails, TcpRtspVideoSource on port 554. PlaybackLoop uses
 * rtspClient without a null check, so OpenStream must succeed first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using MideDor.DevCon.Vivotek.Basic.RTP.Core;

using Basic;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Gardalor.Frames.Sound;

/// <summary>
/// Provider that makes a single connection attempt. It requests audio only when sound is on, and it
/// logs connection errors and reports them as a failed open instead of throwing.
/// </summary>
public abstract class RtpOverHttpStream : RtpStreamBase2
{
    /// <summary>
    /// Created by OpenStream and set to null by ClearSources; the audio callback reads its
    /// StreamInfo on every packet.
    /// </summary>
    protected RtspClientBase13 rtspClient;
    /// <summary>
    /// Built with the G.711 u-law frame granularity; when Decode returns null, the packet is
    /// dropped.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public RtpOverHttpStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {

    }
    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        // Resets the depacketizer and stream IDs before any connection attempt; its result is
        // always true and is not checked.
        base.OpenStream(cancellationToken);
        try
        {
            // The two branches differ only in stream type; every other argument comes from the
            // connection parameters and the inherited host, port and Path2.
            if (conParams.IsSoundOn)
            {
                rtspClient = new TcpRtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                rtspClient = new TcpRtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            // The open result is exactly Connect's result; an exception anywhere above is logged
            // and turned into false.
            return rtspClient.Connect();
        }
        catch (Exception ex)
        {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Stops and drops the client so the next OpenStream creates a new one; if Stop throws, the
    /// exception reaches the caller and rtspClient stays set.
    /// </summary>
    protected override void ClearSources()
    {            
        try
        {
            if (rtspClient != null)
            {
                rtspClient.Stop();
                rtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Runs inside the client's StartReceiving, which gets both callbacks and the token; each
    /// callback takes a payload and a last-packet flag.
    /// </summary>
    protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
    {
        rtspClient.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), cancellationToken);
    }
    /// <summary>
    /// Splits the payload on the H.264 start code and feeds the pieces in order to the
    /// depacketizer. Only the last piece carries bLast: three pieces are parsed as false, false,
    /// bLast. startTicks is passed by ref, so the depacketizer can update the shared time origin
    /// across calls.
    /// </summary>
    protected virtual void OnVideoData(byte[] bytes, bool bLast)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }
        List<byte[]> listFrames = FrameAssembler6.SplitOnSequence(bytes, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        // An empty split list parses nothing; the loop stops at Count - 1 and leaves the final
        // piece for the call below.
        if (listFrames.Count > 0)
        {
            for (int i = 0; i < listFrames.Count - 1; i++)
            {
                frameAssembler.ParseNalUnit(listFrames[i], 0, listFrames[i].Length, false, StreamId, ref startTicks);
            }

            frameAssembler.ParseNalUnit(listFrames[listFrames.Count - 1], 0, listFrames[listFrames.Count - 1].Length, bLast, StreamId, ref startTicks);
        }
    }
    /// <summary>
    /// Builds one sound frame per packet from the codec described in AudioConfigBytes. The layout
    /// is a 4-byte length, then that many bytes of codec name, then codec-specific ASCII text for
    /// the rest.
    /// </summary>
    protected virtual void OnAudioData(byte[] bytes, bool bLast)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }

        // The config is read again for every packet. A name of length N takes bytes 4 to 3+N: for
        // N=3 that is bytes 4..6, and the info text starts at byte 7.
        int iLenEncType = BitConverter.ToInt32(rtspClient.StreamInfo.AudioConfigBytes, 0);
        string strEncType = Encoding.UTF8.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4, iLenEncType).Trim();

        RawSoundFrame rsf = null;
        // Names are compared with the enum names ignoring case; a name that matches none leaves
        // rsf null, and the packet is dropped below.
        if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            // The AAC info is a key=value list split by ';'. config is parsed as hex and the three
            // length fields as decimal, so a missing or malformed one makes int.Parse throw.
            string strAACMedialInfo = Encoding.ASCII.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4 + iLenEncType, rtspClient.StreamInfo.AudioConfigBytes.Length - 4 - iLenEncType);
            int iConfig = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int iSizeLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexDeltaLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            // Bitrate is optional: it stays 0 when the field is absent or not a number.
            int iBitrate = 0;
            int.TryParse(StringParser.GetFieldValue(strAACMedialInfo, "bitrate", new char[] { '=' }, new char[] { ';' }), out iBitrate);

            rsf = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes), iConfig, iIndexDeltaLength, iIndexLength, iSizeLength, iBitrate);
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {
            // G.711 packets are decoded before wrapping; a null result drops the packet.
            byte[] bytes_g711 = g711Decoder.Decode(bytes);
            if (bytes_g711 == null)
            {
                return;
            }
            rsf = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes_g711));
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            // The G.726 info text is one number multiplied by 1000, so "32" becomes 32000; it is
            // passed with the default bit order.
            string strG726Info = Encoding.ASCII.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4 + iLenEncType, rtspClient.StreamInfo.AudioConfigBytes.Length - 4 - iLenEncType);
            rsf = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes), int.Parse(strG726Info) * 1000, default(GBitOrder));
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
        {
            rsf = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes));
        }

        // Only a recognised codec gets this far; the frame is published raw first, then pushed as
        // a sound frame.
        if (rsf == null) return;
        FrameProviderBase3.PublishRawFrame(rsf);

        base.PushSoundFrame(rsf);
    }
}

/// <summary>
/// Provider that tries a client tunnelled over HTTP first and, when that throws or does not
/// connect, falls back to a TCP RTSP client.
/// </summary>
public abstract class RtpStreamWithTcpFallback : RtpStreamBase2
{
    protected RtspClientBase13 rtspClient;
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());
    public RtpStreamWithTcpFallback(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {

    }
    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        base.OpenStream(cancellationToken);
        bool connected = false;
        try
        {
            // The port comes from the configured address and defaults to 80 when the address has
            // none. The field is overwritten on each open, so it holds 554 only after a fallback.
            // An exception here, such as a non-numeric port, also leads to the fallback.
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            if (conParams.IsSoundOn)
            {
                rtspClient = new RtspTunnelFrameClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                rtspClient = new RtspTunnelFrameClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            // An exception or a false result both leave connected false and start the fallback
            // below.
            connected = rtspClient.Connect();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        if (!connected)
        {
            // The failed tunnel client is stopped before it is replaced; errors from Stop are only
            // logged, so the fallback still runs.
            try
            {
                if (rtspClient != null)
                {
                    rtspClient.Stop();
                    rtspClient = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }

            // The fallback uses port 554 whatever the address says. Unlike the first attempt, its
            // Connect result or exception goes straight to the caller.
            port = 554;
            if (conParams.IsSoundOn)
            {
                rtspClient = new TcpRtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                rtspClient = new TcpRtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                    host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            connected = rtspClient.Connect();
        }
        return connected;
    }

    /// <summary>
    /// Unlike the other provider's ClearSources, a Stop failure still nulls rtspClient before
    /// rethrowing, so the failed client is not reused by the next open.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (rtspClient != null)
            {
                rtspClient.Stop();
                rtspClient = null;
            }
        }
        catch (Exception)
        {
            rtspClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
    {
        rtspClient.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), cancellationToken);
    }
    /// <summary>
    /// Same splitting as the other provider: every piece but the last is parsed with false, and the
    /// last one with bLast.
    /// </summary>
    protected virtual void OnVideoData(byte[] bytes, bool bLast)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }
        List<byte[]> listFrames = FrameAssembler6.SplitOnSequence(bytes, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
        if (listFrames.Count > 0)
        {
            for (int i = 0; i < listFrames.Count - 1; i++)
            {
                frameAssembler.ParseNalUnit(listFrames[i], 0, listFrames[i].Length, false, StreamId, ref startTicks);
            }

            frameAssembler.ParseNalUnit(listFrames[listFrames.Count - 1], 0, listFrames[listFrames.Count - 1].Length, bLast, StreamId, ref startTicks);
        }
    }
    /// <summary>
    /// Reads the same config layout as the other provider's audio handler and adds a G.711 A-law
    /// case.
    /// </summary>
    protected virtual void OnAudioData(byte[] bytes, bool bLast)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }

        int iLenEncType = BitConverter.ToInt32(rtspClient.StreamInfo.AudioConfigBytes, 0);
        string strEncType = Encoding.UTF8.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4, iLenEncType).Trim();

        RawSoundFrame rsf = null;
        if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string strAACMedialInfo = Encoding.ASCII.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4 + iLenEncType, rtspClient.StreamInfo.AudioConfigBytes.Length - 4 - iLenEncType);
            int iConfig = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int iSizeLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexDeltaLength = int.Parse(StringParser.GetFieldValue(strAACMedialInfo, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int iBitrate = 0;
            int.TryParse(StringParser.GetFieldValue(strAACMedialInfo, "bitrate", new char[] { '=' }, new char[] { ';' }), out iBitrate);

            rsf = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes), iConfig, iIndexDeltaLength, iIndexLength, iSizeLength, iBitrate);
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {
            byte[] bytes_g711 = g711Decoder.Decode(bytes);
            if (bytes_g711 == null)
            {
                return;
            }
            rsf = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes_g711));
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
        {
            // A-law packets go through the same decoder instance as u-law ones; a null result
            // drops the packet.
            byte[] bytes_g711 = g711Decoder.Decode(bytes);
            if (bytes_g711 == null)
            {
                return;
            }
            rsf = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes_g711));
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string strG726Info = Encoding.ASCII.GetString(rtspClient.StreamInfo.AudioConfigBytes, 4 + iLenEncType, rtspClient.StreamInfo.AudioConfigBytes.Length - 4 - iLenEncType);
            rsf = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes), int.Parse(strG726Info) * 1000, default(GBitOrder));
        }
        else if (string.Compare(strEncType, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
        {
            rsf = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytes));
        }

        // An unrecognised codec drops the packet; otherwise the frame is published, then pushed,
        // as in the other provider.
        if (rsf == null) return;
        FrameProviderBase3.PublishRawFrame(rsf);

        base.PushSoundFrame(rsf);
    }
}
