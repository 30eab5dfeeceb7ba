using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

/// <summary>
/// Base for audio/video CGI stream providers. Subclasses must set host, sourcePort and StreamIndex
/// before calling OpenStream.
/// </summary>
public abstract class AudioVideoStreamBase2 : FrameProviderBase7
{
    private VideoFrameSource frameSender;
    private SoundFrameSource audioFrameSender;

    protected CgiStreamClient StreamClient;
    protected int StreamIndex;
    
    private readonly CameraSettings videoJoiner = new FrameBuffer6();
    private readonly AudioCodec soundJoiner = new ImaAdpcmCodec(8000, GBitOrder.BigEndian);
    
    public AudioVideoStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Read timeout of 15 s, tripled to 45 s when HQ is requested.
        int timeoutMs = 15000;
        
        if (IsHQRequested())
        {
            timeoutMs *= 3;
        }
        
        // Requests and clients differ only in stream type; audio is asked for only when sound is
        // on.
        if (conParams.IsSoundOn)
        {
            StreamClient = new CgiStreamClient(
                Credentials2,
                host,
                sourcePort,
                StreamIndex,
                conParams.IsNarrow,
                timeoutMs,
                EanStreamType.VideoAndAudio,
                136, 145);
        }
        else
        {
            StreamClient = new CgiStreamClient(
                Credentials2,
                host,
                sourcePort,
                StreamIndex,
                conParams.IsNarrow,
                timeoutMs,
                EanStreamType.VideoOnly,
                136, 145);
        }

        return StreamClient.Open();

    }

    /// <summary>
    /// StreamClient is cleared even when Close throws, so a later close does not retry; the
    /// exception is still rethrown.
    /// </summary>
    protected override void CloseStream()
    {
        try
        {
            if (StreamClient != null)
            {
                StreamClient.Close();
                StreamClient = null;
            }
        }
        catch (Exception)
        {
            StreamClient = null;
            throw;
        }
    }

    /// <summary>
    /// Both sinks must exist before StartReceiving, because the handlers use them as soon as data
    /// arrives.
    /// </summary>
    protected override void InitializeSinks(CancellationToken token)
    {
        frameSender = new VideoFrameSource(ReferencedBytesFactory);
        frameSender.OnRawVideoFrameReceived += DriverOnRawVideoFrameReceived;

        audioFrameSender = new SoundFrameSource(ReferencedBytesFactory);
        audioFrameSender.OnRawSoundFrameReceived += DriverOnRawSoundFrameReceived;

        StreamClient.StartReceiving(RawVideoHandler, OctaVoceJpegAudioHandler, null, token);
    }

    private void RawVideoHandler(ByteDataChunk obj)
    {
        frameSender.ProcessMpeg4Data(obj, true, videoJoiner);
    }
    
    private void OctaVoceJpegAudioHandler(ByteDataChunk obj)
    {
        audioFrameSender.PushJpeg(obj, soundJoiner);
    }
}
