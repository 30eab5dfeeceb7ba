/*
 * Fits CgiStreamClient into the CameraStreamBase lifecycle. OpenStream builds and opens a client,
 * PlaybackLoop wires decoders to the base frame sinks and starts receiving, and ClearSources
 * closes the client. Video chunks go to a VideoStreamDecoder along with the NAL unit helper, and
 * audio chunks go to an AudioFrameDispatcher along with one IMA ADPCM codec instance.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using NalUnitValidator = H264VideoCodec;
using ImaAdpcmCodec = ImaAdpcmFormat;

public abstract class StreamProviderBase6 : CameraStreamBase
{
    #region Constructor

    protected CgiStreamClient streamClient;

    protected int channel;

    private readonly VideoCodec2 _codeHelper;

    private VideoStreamDecoder videoFeeder;

    private AudioFrameDispatcher audioFeeder;

    private readonly CodecBase audioCodec = new ImaAdpcmCodec(8000, default(GBitOrder));

    protected StreamProviderBase6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Reads the usenalunitvalidation parameter, with false as the default argument, and passes
        // it to the helper used on every video chunk.
        bool isNalUnitsCorrect = base.GetAdditionalParam("usenalunitvalidation", false);
        _codeHelper = new NalUnitValidator(isNalUnitsCorrect);
    }

    #endregion Constructor

    #region Methods

    protected override bool OpenStream(CancellationToken cancel)
    {
        // Timeout in milliseconds for both the request and the reads: 15000, or 45000 when
        // IsNarrow is set.
        int realTimeout = 15000;
        if (IsNarrow)
        {
            realTimeout = realTimeout * 3;
        }
        // Sound on requests VideoAndAudio, otherwise VideoOnly; markers 133 and 145 are passed in
        // both cases.
        if (conParams.IsSoundOn)
        {
            streamClient = new CgiStreamClient(
                                credentials, ipAddress, port, channel, conParams.IsNarrow, realTimeout, EanStreamType.VideoAndAudio, 133, 145);
        }
        else
        {
            streamClient = new CgiStreamClient(
                                credentials, ipAddress, port, channel, conParams.IsNarrow, realTimeout, EanStreamType.VideoOnly, 133, 145);
        }
        
        return streamClient.Open();
    }

    protected override void ClearSources()
    {
        try
        {
            if (streamClient != null)
            {
                streamClient.Close();
                streamClient = null;
            }
        }
        catch
        {
            // streamClient is cleared even when Close throws, so a later call does not reuse the
            // same client, and the error is then rethrown.
            streamClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken cancel)
    {
        // Feeders are created and subscribed before StartReceiving, so no chunk reaches a null
        // feeder. No motion handler is passed, since neither stream type chosen here uses one.
        videoFeeder = new VideoStreamDecoder(memoryManager);
        videoFeeder.FrameReceived += base.PushFrame;
        audioFeeder = new AudioFrameDispatcher(memoryManager);
        audioFeeder.FrameReceived += base.PushSoundFrame;
        streamClient.StartReceiving(
                        onVideoData,
                        onAudioData,
                        null,
                        cancel);
    }

    void onVideoData(ByteDataChunk b)
    {
        videoFeeder.Submit(b, true, _codeHelper);
    }
    void onAudioData(ByteDataChunk b)
    {
        audioFeeder.PushPayload(b, audioCodec);
    }

    #endregion Methods
}
