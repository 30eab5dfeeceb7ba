/*
 * Base for stream providers that receive video and optional audio through an EvFocusEanStreamer
 * and pass them to decoders. Init builds the streamer from host, controlPort and StreamTypeCode
 * set by the subclass. Run wires decoder events before handing the data callbacks to the streamer.
 * Video chunks go straight to the decoder, with no header inserted first.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

public abstract class EvFocusStreamProviderBase : FrameProviderBase2
{
    private ArchiveFrameDecoder videoDecoder;
    private SoundDepacketizer soundDepacketizer;
    protected EvFocusEanStreamer streamer;
    protected int StreamTypeCode;
    private readonly EncoderSettings chunkForwarder = new ChunkForwarder();
    private readonly AudioCodec soundDecoder
        = new AdpcmSoundDecoder(8000, GBitOrder.LittleEndian);

    public EvFocusStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Init(CancellationToken cancellationToken)
    {
        // 15000, tripled to 45000 for a slow connection, and passed to the streamer as given.
        var timeout = 15000;

        if (IsSlowConnection())
            timeout *= 3;

        // The branches differ only in whether audio is requested.
        if (conParams.IsSoundOn)
            streamer
                = new EvFocusEanStreamer(CameraCredentials, host, controlPort, StreamTypeCode, conParams.IsNarrow, timeout, EanStreamType.VideoAndAudio, 136, 145);
        else
            streamer
                = new EvFocusEanStreamer(CameraCredentials, host, controlPort, StreamTypeCode, conParams.IsNarrow, timeout, EanStreamType.VideoOnly, 136, 145);

        return streamer.Init();
    }

    /// <summary>
    /// streamer is nulled even when Close fails, before the exception is rethrown, so a later Stop
    /// skips Close.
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
        // New decoder objects and subscriptions are made on each Run.
        videoDecoder = new ArchiveFrameDecoder(ByteRefFactory);
        videoDecoder.VideoFrameReady += OnVideoFrame;
        soundDepacketizer = new SoundDepacketizer(ByteRefFactory);
        soundDepacketizer.FrameReceived += OnSoundFrame;
        streamer.Receive(OnVideoData, OnAudioData, null, cancellationToken);
    }

    private void OnVideoData(ByteDataChunk chunk)
    {
        // Every chunk passes through the one shared chunkForwarder.
        videoDecoder.Decode(chunk, true, chunkForwarder);
    }

    private void OnAudioData(ByteDataChunk chunk)
    {
        soundDepacketizer.PushPayload(chunk, soundDecoder);
    }
}
