/*
 * Adds RTSP transport to the H.264 base: TryConnect opens an RtspFrameStartSession with the stored
 * flags, and StartReceiving hands the session three callbacks. Video payloads are split at H.264
 * start codes and fed to the inherited assembler. Audio payloads are decoded by the format the
 * session names in AudioFormatInfo, then published and passed on as sound frames. TryConnect must
 * succeed before StartReceiving.
 */
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

public abstract class RtspSoundStreamSource : H264StreamSource
{
    /// <summary>
    /// These flags go unchanged into the session constructor, so they must be set before
    /// TryConnect.
    /// </summary>
    protected bool sendKeepAlive = true;
    protected bool requestVideoTrack = true;
    protected bool requestAudioTrack = true;

    protected bool useTcpTransport;
    protected RTSPClient rtspClient;
    protected bool authenticateRequests = true;
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspSoundStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Picks VideoAndAudio when sound is on and VideoOnly otherwise, and ignores the base connect
    /// result. Any exception from building or connecting the session is logged with its text and
    /// reported as false.
    /// </summary>
    protected override bool TryConnect(CancellationToken cancellationToken)
    {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streamType = RtspStreamType.VideoAndAudio;

        }
        else
        {
            streamType = RtspStreamType.VideoOnly;

        }
        base.TryConnect(cancellationToken);
        try
        {
            rtspClient = new RtspFrameStartSession(conParams.Login, conParams.Password, streamType, host,
                port, Path2, conParams.IsNarrow, sendKeepAlive, useTcpTransport, authenticateRequests, requestAudioTrack, 
                requestVideoTrack, conParams.IsIpv6Enabled);
            return rtspClient.Connect();
        }
        catch (Exception e)
        {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            // Clearing the field makes a second call a no-op; if Disconnect throws, the exception
            // propagates and the field keeps its reference.
            if (rtspClient != null)
            {
                rtspClient.Disconnect();
                rtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void StartReceiving(CancellationToken cancellationToken)
    {
        // Only TryConnect sets rtspClient, so this needs a successful connect first.
        rtspClient.StartReceiving(HandleVideoData, HandleSoundData, HandleMetadata, cancellationToken);
    }

    protected virtual void HandleVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        // A payload may carry several NAL units: three units give three chunks, the first two sent
        // with marker false and only the last with the RTP marker, so a frame closes after its
        // final unit. FrameTimestamp goes by reference so the assembler can update it.
        List<byte[]> packs = ChunkAssembler.SplitByDelimiter(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (packs.Count > 0)
        {
            for (int i = 0; i < packs.Count - 1; i++)
            {
                frameWriter.ProcessNalUnit(packs[i], 0, packs[i].Length, false, StreamId, ref FrameTimestamp);
            }
            frameWriter.ProcessNalUnit(packs[packs.Count - 1], 0, packs[packs.Count - 1].Length, marker, StreamId, ref FrameTimestamp);
        }
    }

    protected virtual void HandleSoundData(byte[] audioData, bool marker)
    {
        if (audioData == null || audioData.Length == 0)
        {
            return;
        }
        // AudioFormatInfo holds a 4-byte length N, then N bytes of format name, then parameter
        // text to the end; with N = 5 the name is bytes 4 to 8 and parameters start at byte 9.
        int headerArrLength = BitConverter.ToInt32(rtspClient.Session.AudioFormatInfo, 0);
        string formatStr = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4, headerArrLength).Trim();
        RawSoundFrame soundFrame = null;
        if (string.Compare(formatStr, EncodingFormats.mpeg4.ToString(), true) == 0)
        {
            // The parameter text is read as SDP fields: config is parsed as hex, so "1408" gives
            // 5128, and the length fields must be decimal, since int.Parse throws otherwise.
            string sdpConfig = Encoding.ASCII.GetString(rtspClient.Session.AudioFormatInfo, 4 + headerArrLength, rtspClient.Session.AudioFormatInfo.Length - 4 - headerArrLength);
            // Получение параметров
            int config = int.Parse(SdpFieldParser.GetFieldValue(sdpConfig, "config", new[] { '=' }, new[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(SdpFieldParser.GetFieldValue(sdpConfig, "SizeLength", new[] { '=' }, new[] { ';' }));
            int indexLength = int.Parse(SdpFieldParser.GetFieldValue(sdpConfig, "IndexLength", new[] { '=' }, new[] { ';' }));
            int indexDeltaLength = int.Parse(SdpFieldParser.GetFieldValue(sdpConfig, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            int constDuration = 0;
            // bitrate is optional: TryParse leaves constDuration at 0 when it is missing or not a
            // number.
            Int32.TryParse(SdpFieldParser.GetFieldValue(sdpConfig, "bitrate", new[] { '=' }, new[] { ';' }), out constDuration);

            soundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData), config, indexDeltaLength, indexLength, sizeLength, constDuration);
        }
        else if (string.Compare(formatStr, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result drops this packet without publishing anything.
            byte[] fixedAudioData = g711Decoder.Decode(audioData);
            if (fixedAudioData == null)
            {
                return;
            }
            soundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(fixedAudioData));
        }
        else if (string.Compare(formatStr, EncodingFormats.G726.ToString(), true) == 0)
        {
            string rate = Encoding.ASCII.GetString(rtspClient.Session.AudioFormatInfo, 4 + headerArrLength, rtspClient.Session.AudioFormatInfo.Length - 4 - headerArrLength);
            // The parameter text is a rate in thousands, so "32" yields 32000.
            soundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData), Int32.Parse(rate) * 1000, GBitOrder.RForwardLBackward);
        }
        else if (string.Compare(formatStr, EncodingFormats.AMR.ToString(), true) == 0)
        {
            soundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData));
        }

        FrameProviderBase3.PublishRawFrame(soundFrame);
        base.OnSoundFrame(soundFrame);
    }

    protected virtual void HandleMetadata(byte[] sdpData)
    {
    }
}
