/*
 * Opens a camera CGI stream for video, or for video and audio when sound is on, and routes the
 * received chunks into the base class frame events. OpenStream builds and opens StreamClient.
 * PlaybackLoop then creates the video decoder and the audio dispatcher, hooks them to PushFrame
 * and PushSoundFrame, and starts receiving, so OpenStream must run before it. ClearSources closes
 * the client and drops it.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using ImaAdpcmCodec = ImaAdpcmFormat;

public abstract class AudioVideoStreamBase2 : CameraStreamBase
{
    private VideoStreamDecoder frameSender;
    private AudioFrameDispatcher audioFrameSender;

    protected CgiStreamClient StreamClient;
    /// <summary>
    /// OpenStream passes this value to the new CgiStreamClient, so a subclass must set it before
    /// calling this OpenStream.
    /// </summary>
    protected int StreamIndex;
    
    private readonly VideoCodec2 videoJoiner = new PlainVideoCodec();
    private readonly CodecBase soundJoiner = new ImaAdpcmCodec(8000, GBitOrder.BigEndian);
    
    public AudioVideoStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // With IsNarrow set, the timeout becomes 15000 × 3 = 45000 ms; otherwise it stays at 15000
        // ms.
        int timeoutMs = 15000;
        
        if (IsNarrow)
        {
            timeoutMs *= 3;
        }
        
        // The two branches differ only in the stream type requested from the client.
        if (conParams.IsSoundOn)
        {
            StreamClient = new CgiStreamClient(
                credentials,
                ipAddress,
                port,
                StreamIndex,
                conParams.IsNarrow,
                timeoutMs,
                EanStreamType.VideoAndAudio,
                136, 145);
        }
        else
        {
            StreamClient = new CgiStreamClient(
                credentials,
                ipAddress,
                port,
                StreamIndex,
                conParams.IsNarrow,
                timeoutMs,
                EanStreamType.VideoOnly,
                136, 145);
        }

        return StreamClient.Open();

    }

    protected override void ClearSources()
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
            // If Close throws, the reference is still dropped and the exception is rethrown, so no
            // half-closed client is left in the field.
            StreamClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        frameSender = new VideoStreamDecoder(memoryManager);
        frameSender.FrameReceived += PushFrame;

        audioFrameSender = new AudioFrameDispatcher(memoryManager);
        audioFrameSender.FrameReceived += PushSoundFrame;

        // Both handlers use the decoder and dispatcher created just above, so those must exist
        // before receiving starts; no third handler is passed.
        StreamClient.StartReceiving(RawVideoHandler, OctaVoceJpegAudioHandler, null, token);
    }

    private void RawVideoHandler(ByteDataChunk obj)
    {
        frameSender.Submit(obj, true, videoJoiner);
    }
    
    private void OctaVoceJpegAudioHandler(ByteDataChunk obj)
    {
        audioFrameSender.PushPayload(obj, soundJoiner);
    }
}
