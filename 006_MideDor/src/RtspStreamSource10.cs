/*
 * Adds RTSP transport to the MJPEG base: TryConnect opens an RtspBasicSession with the stored
 * flags, and StartReceiving hands the session three callbacks. Video payloads go whole to the
 * inherited JPEG assembler. Audio payloads are decoded by the format named in AudioFormatInfo,
 * then published and passed on as sound frames. TryConnect must succeed before StartReceiving.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Globalization;
using System.Text;
using System.Threading;

public abstract class RtspStreamSource10 : MjpegStreamSource3
{
    protected bool useTcpTransport;
    protected RTSPClient rtspClient;
    protected bool authenticateRequests = true;
    protected bool sendKeepAlive = true;
    protected bool requestVideoTrack = true;
    protected bool requestAudioTrack = true;
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspStreamSource10(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Stream type follows IsSoundOn and the base connect result is ignored; exceptions from
    /// building or connecting the session are not caught here and reach the caller.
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
        rtspClient = new RtspBasicSession(conParams.Login, conParams.Password, streamType, host,
            port, Path2, conParams.IsNarrow, sendKeepAlive, useTcpTransport, authenticateRequests, requestAudioTrack,
            requestVideoTrack, conParams.IsIpv6Enabled);
        return rtspClient.Connect();
    }

    protected override void Disconnect()
    {
        try
        {
            // The field is cleared whether Disconnect succeeds or fails, so afterwards no client
            // is held, while a failing Disconnect still rethrows.
            if (rtspClient != null)
            {
                rtspClient.Disconnect();
                rtspClient = null;
            }
        }
        catch (Exception)
        {
            rtspClient = null;
            throw;
        }
    }

    protected override void StartReceiving(CancellationToken cancellationToken)
    {
        // Needs a prior successful TryConnect, since only it sets rtspClient.
        rtspClient.StartReceiving(HandleVideoData, HandleSoundData, HandleMetadata, cancellationToken);
    }

    protected virtual void HandleVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        // The marker flag is not passed on; each payload is handed to the assembler in full.
        jpegFrameWriter.ProcessData(data, 0, data.Length);
    }

    protected virtual void HandleSoundData(byte[] audioData, bool marker)
    {
        if (audioData == null || audioData.Length == 0)
        {
            return;
        }
        // Layout: a 4-byte length N, N bytes of format name, then parameter text to the end; N = 5
        // puts the name in bytes 4 to 8 and parameters from byte 9.
        byte[] formatInfo = rtspClient.Session.AudioFormatInfo;
        int headerArrLength = BitConverter.ToInt32(formatInfo, 0);
        string formatStr = Encoding.UTF8.GetString(formatInfo, 4, headerArrLength).Trim();
        RawSoundFrame soundFrame = null;
        if (IsFormat(formatStr, EncodingFormats.mpeg4))
        {
            string sdpConfig = ReadFormatParameters(formatInfo, headerArrLength);
            // config is hex, so "1408" gives 5128; the length fields must be decimal, since
            // int.Parse throws otherwise, while bitrate falls back to 0 through TryParse.
            int config = int.Parse(ReadSdpField(sdpConfig, "config"), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ReadSdpField(sdpConfig, "SizeLength"));
            int indexLength = int.Parse(ReadSdpField(sdpConfig, "IndexLength"));
            int indexDeltaLength = int.Parse(ReadSdpField(sdpConfig, "IndexDeltaLength"));
            int constDuration = 0;
            Int32.TryParse(ReadSdpField(sdpConfig, "bitrate"), out constDuration);

            soundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData), config, indexDeltaLength, indexLength, sizeLength, constDuration);
        }
        else if (IsFormat(formatStr, EncodingFormats.G711A))
        {
            // A-law and μ-law packets share one decoder; a null result drops the packet with
            // nothing published.
            byte[] alawData = g711Decoder.Decode(audioData);
            if (alawData == null)
            {
                return;
            }
            soundFrame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(alawData));
        }
        else if (IsFormat(formatStr, EncodingFormats.G711U))
        {
            byte[] ulawData = g711Decoder.Decode(audioData);
            if (ulawData == null)
            {
                return;
            }
            soundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(ulawData));
        }
        else if (IsFormat(formatStr, EncodingFormats.G726))
        {
            string rate = ReadFormatParameters(formatInfo, headerArrLength);
            // The parameter text is a rate in thousands, so "32" yields 32000.
            soundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData), Int32.Parse(rate) * 1000, GBitOrder.RForwardLBackward);
        }
        else if (IsFormat(formatStr, EncodingFormats.AMR))
        {
            soundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(audioData));
        }

        FrameProviderBase3.PublishRawFrame(soundFrame);
        base.OnSoundFrame(soundFrame);
    }

    protected virtual void HandleMetadata(byte[] sdpData)
    {
    }

    /// <summary>
    /// Case-insensitive match against the enum member's name.
    /// </summary>
    private static bool IsFormat(string formatStr, EncodingFormats format)
    {
        return string.Compare(formatStr, format.ToString(), true) == 0;
    }

    /// <summary>
    /// Returns every byte after the 4-byte length and the N-byte name as UTF-8 text.
    /// </summary>
    private static string ReadFormatParameters(byte[] formatInfo, int headerArrLength)
    {
        return Encoding.UTF8.GetString(formatInfo, 4 + headerArrLength, formatInfo.Length - 4 - headerArrLength);
    }

    /// <summary>
    /// Looks up fieldName in text whose pairs use '=' and are separated by ';'.
    /// </summary>
    private static string ReadSdpField(string sdpConfig, string fieldName)
    {
        return SdpFieldParser.GetFieldValue(sdpConfig, fieldName, new[] { '=' }, new[] { ';' });
    }
}
