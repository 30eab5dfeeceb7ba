using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

public abstract class StreamProviderBase6 : FrameProviderBase7
{
    #region Constructor

    protected CgiStreamClient streamClient;

    protected int channel;

    private readonly CameraSettings _codeHelper;

    private VideoFrameSource videoFeeder;

    private SoundFrameSource audioFeeder;

    private readonly AudioCodec audioCodec = new ImaAdpcmCodec(8000, default(GBitOrder));

    protected StreamProviderBase6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        bool isNalUnitsCorrect = base.GetSetting("usenalunitvalidation", false);
        _codeHelper = new NalUnitValidator(isNalUnitsCorrect);
    }

    #endregion Constructor

    #region Methods

    protected override bool Connect(CancellationToken cancel)
    {
        // Both commands and the live stream use this timeout for connect and each read; slow
        // networks get 45000 ms.
        int realTimeout = 15000;
        if (IsSlowNetwork())
        {
            realTimeout = realTimeout * 3;
        }
        if (conParams.IsSoundOn)
        {
            // 133 and 145 are the frame-type bytes (0x85 and 0x91) matched by the video and audio
            // handlers against header byte 15.
            streamClient = new CgiStreamClient(
                                credentials, host, port, channel, conParams.IsNarrow, realTimeout, EanStreamType.VideoAndAudio, 133, 145);
        }
        else
        {
            streamClient = new CgiStreamClient(
                                credentials, host, port, channel, conParams.IsNarrow, realTimeout, EanStreamType.VideoOnly, 133, 145);
        }
        
        return streamClient.Open();
    }

    protected override void Disconnect()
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
            streamClient = null;
            throw;
        }
    }

    protected override void StartStreaming(CancellationToken cancel)
    {
        // Feeders are created before StartReceiving so callbacks arriving on the receive path
        // always find them set.
        videoFeeder = new VideoFrameSource(ReferencedBytesFactory);
        videoFeeder.OnFrameReady += base.OnFrameReady;
        audioFeeder = new SoundFrameSource(ReferencedBytesFactory);
        audioFeeder.OnFrameReady += base.OnSoundFrameReady;
        streamClient.StartReceiving(
                        onVideoData,
                        onAudioData,
                        null,
                        cancel);
    }

    void onVideoData(ByteDataChunk b)
    {
        videoFeeder.ReceivedBytes(b, true, _codeHelper);
    }
    void onAudioData(ByteDataChunk b)
    {
        audioFeeder.ReceivedBytes(b, audioCodec);
    }

    #endregion Methods
}
