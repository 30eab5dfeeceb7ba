/*
 * Extends the video provider so that it opens an RTSP session, with or without audio, and turns
 * received chunks into frames. OpenStream resets base state and the chunk accumulator, creates a
 * client whose stream type follows the sound setting, and starts its session. PlaybackLoop then
 * runs the client's receive loop, which calls OnVideoData and OnAudioData. Video chunks are
 * accumulated, split on MPEG-4 start codes and fed to the frame sink. Audio chunks are wrapped in
 * a raw frame type picked from the session's audio configuration and published. ClearSources stops
 * the client and drops it.
 */
using System;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Deprecated;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

/// <summary>
/// Подключение поточного видео к IP-камерам, работащим по протоколу RTP/RTSP.
/// </summary>
public abstract class RtspAudioFrameProvider : RtspVideoFrameProvider
{
    protected RtspConfiguredVideoClient Client;
    protected ChunkAccumulator Assembler = new ChunkAccumulator();

    public RtspAudioFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Инициализация подключения.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        // The base call resets the frame sink and assigns fresh stream ids and zero timestamps.
        // Its result, always true in the base, is not used.
        base.OpenStream(token);

        // Resetting here keeps accumulator state from a previous session out of the new stream.
        Assembler.Reset();

        // The two branches differ only in stream type: VideoAndAudio when sound is on, VideoOnly
        // otherwise.
        if (this.conParams.IsSoundOn)
        {
            this.Client = new RtspConfiguredVideoClient(
                    this.conParams.Login,
                    this.conParams.Password,
                    RtspStreamType.VideoAndAudio,
                    host,
                    port,
                    Path2,
                    conParams.IsNarrow,
                    conParams.IsIpv6Enabled
                );
        }
        else
        {
            this.Client = new RtspConfiguredVideoClient(
                    this.conParams.Login,
                    this.conParams.Password,
                    RtspStreamType.VideoOnly,
                    host,
                    port,
                    Path2,
                    conParams.IsNarrow,
                    conParams.IsIpv6Enabled
                );
        }

        // StartSession's result becomes OpenStream's result. PlaybackLoop dereferences Client, so
        // it relies on this method having set it.
        return this.Client.StartSession();
    }

    /// <summary>
    /// Просто закрытие соединения.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (this.Client != null)
            {
                this.Client.StopSession();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // Client is cleared on failure as well, so a failing StopSession still drops the
            // reference and a later call will not retry it. The exception is then rethrown.
            this.Client = null;
            throw;
        }
    }

    private void OnVideoData(byte[] data, bool isKeyFrame)
    {
        // Null or empty input resets the accumulator, discarding any partial data, and emits
        // nothing.
        if (data == null || data.Length == 0)
        {
            this.Assembler.Reset();
            return;
        }

        // A null result from Append means nothing goes to the sink for this chunk. Otherwise the
        // returned bytes are split on MPEG-4 start codes.
        var challengeStartOffset = this.Assembler.Append(data, isKeyFrame);
        if (challengeStartOffset != null)
        {
            var frames = ChunkAccumulator.SplitOnPattern(challengeStartOffset, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
            foreach (var frame in frames)
            {
                if (frame != null && frame.Length != 0)
                {
                    // startTicks is passed by ref so the sink can update it across calls.
                    // Assembled frames come back through OnVideoFrame, the sink's FrameReceived
                    // handler set in the base constructor.
                    this.FrameSink.ProcessBuffer(frame, 0, frame.Length, this.StreamId, ref this.startTicks);
                }
            }
        }
    }

    private void OnAudioData(byte[] data, bool isKeyFrame)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // AudioConfig is read as a 4-byte length in machine byte order (BitConverter), then that
        // many UTF-8 bytes naming the format, then parameter text. For example, a length of 5 puts
        // the name in bytes 4–8 and the parameters from byte 9.
        int iLength = BitConverter.ToInt32(this.Client.StreamState.AudioConfig, 0);
        string strFormat = Encoding.UTF8.GetString(this.Client.StreamState.AudioConfig, 4, iLength).Trim();

        RawSoundFrame frm = null;
        // Each format comparison ignores case. Formats not matched by any of the four branches
        // leave frm null.
        if (String.Compare(strFormat, EncodingFormats.MPEG4GenericAudio.ToString(), true) == 0)
        {
            var aacParameters = Encoding.ASCII.GetString(this.Client.StreamState.AudioConfig, 4 + iLength, this.Client.StreamState.AudioConfig.Length - 4 - iLength);
            // Parameters are read as key=value pairs separated by semicolons. config is parsed as
            // hexadecimal, and the three length fields use Int32.Parse, so a value that does not
            // parse throws. bitrate uses TryParse and falls back to 0.
            var hex = Int32.Parse(StringFieldParser.GetFieldValue(aacParameters, "config", new[] { '=' }, new[] { ';' }), NumberStyles.AllowHexSpecifier);
            var sizeLength = Int32.Parse(StringFieldParser.GetFieldValue(aacParameters, "SizeLength", new[] { '=' }, new[] { ';' }));
            var indexLength = Int32.Parse(StringFieldParser.GetFieldValue(aacParameters, "IndexLength", new[] { '=' }, new[] { ';' }));
            var indexDeltaLength = Int32.Parse(StringFieldParser.GetFieldValue(aacParameters, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            int bitrate = 0;
            Int32.TryParse(StringFieldParser.GetFieldValue(aacParameters, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
            frm = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), hex, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(strFormat, EncodingFormats.G711U.ToString(), true) == 0)
        {
            frm = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        else if (String.Compare(strFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            var g726Kbps = Encoding.ASCII.GetString(this.Client.StreamState.AudioConfig, 4 + iLength, this.Client.StreamState.AudioConfig.Length - 4 - iLength);
            // The G.726 parameter text is a whole number of kbit/s, scaled to bit/s, so "32"
            // becomes 32000.
            frm = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), Int32.Parse(g726Kbps) * 1000, GBitOrder.Msb);
        }
        else if (String.Compare(strFormat, EncodingFormats.AmrNb.ToString(), true) == 0)
        {
            frm = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }

        // A chunk in an unrecognised format is dropped here.
        if (frm == null) return;
        FrameProviderBase3.PublishRawFrame(frm);
        // As with video in OnVideoFrame, the frame is published first and then pushed.
        base.PushSoundFrame(frm);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Hands both handlers and the token to the client's receive loop. Client must already have
        // been created by OpenStream.
        this.Client.StartReceiving(this.OnVideoData, this.OnAudioData, token);
    }
}
