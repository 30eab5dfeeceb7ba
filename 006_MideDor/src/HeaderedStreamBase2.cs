/*
 * Opens a CGI camera stream with its own numeric client arguments and feeds the received chunks
 * into a video decoder and an audio dispatcher, which raise the base frame events. OpenStream
 * resets the header flag and builds the client. PlaybackLoop wires the handlers and starts
 * receiving. RawVideoHandler submits the stored header before the first video chunk after each
 * open. ClearSources closes the client.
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

/// <summary>
/// Like AudioVideoStreamBase2, but uses RawVideoCodec and puts a fixed MPEG-4 header packet ahead of
/// the first video chunk of each opened stream.
/// </summary>
public abstract class HeaderedStreamBase2 : CameraStreamBase
{
    private VideoStreamDecoder frameSender;
    private AudioFrameDispatcher audioFrameSender;

    protected CgiStreamClient StreamClient;
    protected int StreamIndex;
    /// <summary>
    /// RawVideoHandler sets this once the header is submitted, and OpenStream resets it, so each
    /// reconnection sends the header again.
    /// </summary>
    bool _isSetupSpecialIPacketSent;
    
    private readonly VideoCodec2 videoJoiner = new RawVideoCodec();
    private readonly CodecBase soundJoiner = new ImaAdpcmCodec(8000, GBitOrder.BigEndian);
    /// <summary>
    /// Submitted as is, with false as the second argument; this class never changes it.
    /// </summary>
    private byte[] _ispacket = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x01, 0x00, 0x00, 0x01, 0xb5, 0x89, 0x13, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x20, 0x00, 0xc4, 0x8d, 0x88, 0x00, 0x7d, 0x28, 0x04, 0x80, 0x14, 0x63 };
    
    protected HeaderedStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool OpenStream(CancellationToken token)
    {
        _isSetupSpecialIPacketSent = false;

        // The timeout is 15000 ms, or 45000 ms when IsNarrow is set.
        int timeoutMs = 15000;
        
        if (IsNarrow)
        {
            timeoutMs *= 3;
        }
        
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
                129, 145);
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
                129, 145);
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
            // Dropping the reference before rethrowing keeps a failed Close from leaving the old
            // client in place.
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

        // The handlers use frameSender and audioFrameSender, which are created just above, so this
        // call must come after them.
        StreamClient.StartReceiving(RawVideoHandler, OctaVoceJpegAudioHandler, null, token);
    }

    private void RawVideoHandler(ByteDataChunk obj)
    {
        // The header goes to the decoder ahead of the first received chunk. The flag is set only
        // after Submit returns, so if Submit throws, the flag stays false and the header is tried
        // again with the next chunk.
        if (!_isSetupSpecialIPacketSent)
        {
            frameSender.Submit(this._ispacket, false, videoJoiner);
            _isSetupSpecialIPacketSent = true;
        }
       frameSender.Submit(obj, true, videoJoiner);
    }

    private void OctaVoceJpegAudioHandler(ByteDataChunk obj)
    {
        audioFrameSender.PushPayload(obj, soundJoiner);
    }
}
