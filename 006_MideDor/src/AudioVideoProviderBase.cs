/*
 * Opens a MotionStreamBase connection to the camera and routes its video and audio chunks into two
 * assemblers, whose finished frames reach the base class through OnVideoFrame and OnSoundFrame.
 * Open builds the connection from Host, Port and streamNumber, so a subclass such as
 * CgiAudioVideoProvider sets those before calling it. Open must also run before ConnectPipelines,
 * which starts that connection. StopStreaming stops the connection and drops it.
 */
using System;
using Basic;

public abstract class AudioVideoProviderBase : FrameProviderBase9
{
    private FrameAssembler3 frameAssembler;
    private AudioFrameAssembler audioAssembler;

    protected MotionStreamBase connection;
    protected int streamNumber;

    private readonly IFrameContext chunkQueue = new PlainVideoCodec();
    private readonly IAudioFormat audioFormat = new BigEndianAudioPayload(8000, Gardalor.Frames.Sound.GBitOrder.MsbFirst);

    public AudioVideoProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open()
    {
        // The base timeout is 15000 ms, and a slow connection triples it to 45000 ms.
        int requestTimeoutMs = 15000;
        if (IsSlowConnection())
        {
            requestTimeoutMs *= 3;
        }

            // The sound flag only switches the stream type between VideoAndAudio and VideoOnly;
            // every other constructor argument stays the same.
            if (conParams.IsSoundOn)
            {
                connection = new MotionStreamBase(CameraCredentials, Host, Port, streamNumber, conParams.IsNarrow, requestTimeoutMs, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType.VideoAndAudio, 136, 145);
            }
            else
            {
                connection = new MotionStreamBase(CameraCredentials, Host, Port, streamNumber, conParams.IsNarrow, requestTimeoutMs, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType.VideoOnly, 136, 145);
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
            // The field is cleared before rethrowing, so a repeated StopStreaming finds null and
            // does not call Stop again on the failed connection.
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

        // Both assemblers are created and subscribed before Start, so the data callbacks below
        // find them ready.
        connection.Start(OnVideoData, OnAudioData, null);
    }

    private void OnVideoData(Basic.Data.ByteDataChunk b)
    {
        frameAssembler.Submit(b, true, chunkQueue);
    }

    private void OnAudioData(Basic.Data.ByteDataChunk b)
    {
        audioAssembler.PushPayload(b, audioFormat);
    }
}
