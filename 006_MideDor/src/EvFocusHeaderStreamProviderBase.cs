/*
 * Base for stream providers that pull video and optional audio from the camera through an
 * EvFocusEanStreamer and feed them to decoders. Init builds the streamer from host, controlPort
 * and StreamTypeCode, which subclasses must set beforehand. Run wires the decoders' output events
 * and then hands the data callbacks to the streamer. A fixed header is pushed into the video
 * decoder once per Init, ahead of the first received chunk.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

public abstract class EvFocusHeaderStreamProviderBase : FrameProviderBase2
{
    private ArchiveFrameDecoder videoDecoder;
    private SoundDepacketizer soundDepacketizer;
    protected EvFocusEanStreamer streamer;
    protected int StreamTypeCode;
    /// <summary>
    /// Reset in Init, so a re-initialised provider sends the header again.
    /// </summary>
    private bool headerSent;
    private readonly EncoderSettings chunkBuffer = new ChunkBuffer();
    private readonly AudioCodec soundDecoder
        = new AdpcmSoundDecoder(8000, GBitOrder.LittleEndian);

    private byte[] streamHeader
        = { 0x00, 0x00, 0x01, 0xb0, 0x01, 0x00, 0x00, 0x01, 0xb5, 0x89, 0x13, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x20, 0x00, 0xC4, 0x8D, 0x88, 0x00, 0x7D, 0x28, 0x04, 0x80, 0x14, 0x63 };

    protected EvFocusHeaderStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Init(CancellationToken cancellationToken)
    {
        headerSent = false;
        // 15000, or 45000 when the connection is marked slow.
        var timeout = 15000;

        if (IsSlowConnection())
            timeout *= 3;

        // The two branches differ only in whether audio is requested.
        if (conParams.IsSoundOn)
            streamer
                = new EvFocusEanStreamer(CameraCredentials, host, controlPort, StreamTypeCode, conParams.IsNarrow, timeout, EanStreamType.VideoAndAudio, 129, 145);
        else
            streamer
                = new EvFocusEanStreamer(CameraCredentials, host, controlPort, StreamTypeCode, conParams.IsNarrow, timeout, EanStreamType.VideoOnly, 129, 145);

        return streamer.Init();
    }

    /// <summary>
    /// Clears streamer even when Close throws, then rethrows, so a repeated Stop does not call
    /// Close on the same instance again.
    /// </summary>
    protected override void Stop()
    {
        try
        {
            if (streamer != null)
            {
                streamer.Close();
                streamer = null;
            }
        }
        catch (Exception)
        {
            streamer = null;
            throw;
        }
    }

    protected override void Run(CancellationToken cancellationToken)
    {
        // Decoders are recreated on every Run, each with fresh event subscriptions.
        videoDecoder = new ArchiveFrameDecoder(ByteRefFactory);
        videoDecoder.VideoFrameReady += OnVideoFrame;
        soundDepacketizer = new SoundDepacketizer(ByteRefFactory);
        soundDepacketizer.FrameReceived += OnSoundFrame;
        streamer.Receive(OnVideoData, OnAudioData, null, cancellationToken);
    }

    private void OnVideoData(ByteDataChunk chunk)
    {
        // The header goes through the same chunkBuffer as the data that follows, with the second
        // Decode argument false instead of true.
        if (!headerSent)
        {
            videoDecoder.Decode(streamHeader, false, chunkBuffer);
            headerSent = true;
        }

        videoDecoder.Decode(chunk, true, chunkBuffer);
    }

    private void OnAudioData(ByteDataChunk chunk)
    {
        soundDepacketizer.PushPayload(chunk, soundDecoder);
    }
}
