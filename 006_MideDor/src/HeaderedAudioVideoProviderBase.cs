/*
 * Streams video and audio from a camera like AudioVideoProviderBase, with one difference in the
 * video path. On each connection, a fixed byte sequence is submitted to the frame assembler once
 * before the first video chunk received. headerSent carries that state from Open to OnVideoData.
 * Open must run before ConnectPipelines, which starts the connection Open created.
 */
using System;
using Basic;

public abstract class HeaderedAudioVideoProviderBase : FrameProviderBase9
{
    private FrameAssembler3 frameAssembler;
    private AudioFrameAssembler audioAssembler;

    protected MotionStreamBase connection;
    protected int streamNumber;

    /// <summary>
    /// Open clears this flag, so every new connection gets the header again ahead of its first
    /// chunk.
    /// </summary>
    private bool headerSent;
    private readonly IFrameContext chunkPool = new RawVideoCodec();
    private readonly IAudioFormat audioFormat = new BigEndianAudioPayload(8000, Gardalor.Frames.Sound.GBitOrder.MsbFirst);

    /// <summary>
    /// These fixed bytes go to the frame assembler once per connection, ahead of any camera data.
    /// </summary>
    private Byte[] videoHeader =
    {
        0, 0, 1, 176, 1, 0, 0, 1, 181, 137, 19, 0, 0, 1, 0, 0, 0, 1, 32, 0,
        196, 141, 136, 0, 125, 40, 4, 128, 20, 99
    };

    protected HeaderedAudioVideoProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open()
    {
        headerSent = false;
        int requestTimeoutMs = 15000;
        if (IsSlowConnection())
        {
            requestTimeoutMs *= 3;
        }

            if (conParams.IsSoundOn)
            {
                // The arguments match the unheadered base except that 129 stands in place of 136.
                connection = new MotionStreamBase(CameraCredentials, Host, Port, streamNumber, conParams.IsNarrow, requestTimeoutMs, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType.VideoAndAudio, 129, 145);
            }
            else
            {
                connection = new MotionStreamBase(CameraCredentials, Host, Port, streamNumber, conParams.IsNarrow, requestTimeoutMs, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType.VideoOnly, 129, 145);
            }

        return connection.Open();
    }

    protected override void StopStreaming()
    {
        try
        {
            if (connection != null)
            {
                connection.Stop();
                connection = null;
            }
        }
        catch (Exception)
        {
            connection = null;
            throw;
        }
    }

    protected override void ConnectPipelines()
    {
        frameAssembler = new FrameAssembler3(ReferencedBytes);
        frameAssembler.FrameReceived += OnVideoFrame;

        audioAssembler = new AudioFrameAssembler(ReferencedBytes);
        audioAssembler.FrameReceived += OnSoundFrame;

        connection.Start(OnVideoData, OnAudioData, null);
    }

    private void OnVideoData(Basic.Data.ByteDataChunk b)
    {
        if (!headerSent)
        {
            // The header is submitted with false, whereas camera chunks pass true. It goes in
            // before the flag is set, so it always precedes the first chunk.
            frameAssembler.Submit(videoHeader, false, chunkPool);
            headerSent = true;
        }
        frameAssembler.Submit(b, true, chunkPool);
    }

    private void OnAudioData(Basic.Data.ByteDataChunk b)
    {
        audioAssembler.PushPayload(b, audioFormat);
    }
}
