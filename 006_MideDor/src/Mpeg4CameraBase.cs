/*
 * Shared MPEG-4 reception for HTTP cameras. SendRequest resets the decoder before the base
 * request. StartReceiving wraps Stream in ChunkReader2, which splits each chunk at MPEG-4 start
 * codes and passes the pieces to the decoder. The decoder calls back OnMpeg4Frame, which stamps
 * and pushes each decoded frame.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class Mpeg4CameraBase : FrameCameraBase
{
    protected ChunkReader2 Reader;
    protected Mpeg4FrameDecoder Decoder = new Mpeg4FrameDecoder();

    public Mpeg4CameraBase(ConnectionParameters conParams,
                           SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Decoder.FrameDecoded = new Mpeg4FrameDecoder.Mpeg4FrameHandler(OnMpeg4Frame);
    }

    protected override bool SendRequest()
    {
        Decoder.Reset();
        return base.SendRequest();
    }

    protected override void StartReceiving()
    {
        Reader = new ChunkReader2(Stream, new Action<byte[]>(OnDataReceived));
        Reader.Start();
    }

    private void OnDataReceived(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        List<byte[]> frames = NalUnitSplitter6.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
        foreach (byte[] frame in frames)
        {
            // Empty pieces from the splitter are skipped rather than given to the decoder.
            if (frame != null && frame.Length != 0)
                Decoder.GetFrame(frame, 0, frame.Length, StreamId, ref FrameIndex);
        }
    }

    protected void OnMpeg4Frame(RawMPEG4Frame frame)
    {
        FrameProviderBase2.StampFrame(frame);
        base.PushFrame(frame);
    }
}
