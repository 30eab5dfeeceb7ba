/*
 * Abstract base that reads JPEG frames from an HTTP source. ReadLoop creates a VideoFrameSource
 * and subscribes its frame-created handler. It then pulls chunks from the reader registered for
 * HttpSource until cancellation, parsing each non-empty chunk with one shared FrameBuffer6.
 * GetBorderPattern cuts each image out of the byte stream between the JPEG start-of-image marker
 * 0xFFD8 and the end-of-image marker 0xFFD9, and both borders are matched.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.Threading;
using Basic.Data;
using System.Xml.Serialization;
using Basic.Utils.Network;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.LogFileUtils;
using Gardalor;
using Basic.Utils.Network.Security;
using Basic.Utils.Math;

public abstract class MideDorMpegHTTPFrameProvider : GardalorPullFrameProvider
{
    private VideoFrameSource _decoder;
    /// <summary>
    /// One buffer per provider instance, reused for every chunk parsed in ReadLoop.
    /// </summary>
    private readonly CameraSettings _SimpleMemoryManagerBox = new FrameBuffer6();
    public MideDorMpegHTTPFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override void ReadLoop(CancellationToken ct)
    {
        // The decoder is rebuilt on each ReadLoop call, so a restarted loop begins with an empty
        // parser.
        _decoder = new VideoFrameSource(ReferencedBytesFactory);
        _decoder.CurrentFrameCreated += new Action<RawVideoFrame>(_decoder_CurrentFrameCreated);
        ByteDataChunk dataChunk;
        ChunkReader3 sourse = ServiceLocator.Get<ChunkReader3>(HttpSource);
        while (!ct.IsCancellationRequested)
        {
            dataChunk = sourse.GetData(ct);

            ProcessChunk(dataChunk);
        }
    }
    protected override TransportPattern GetBorderPattern()
    {
        byte[] startBorder = new byte[] { 0xFF, 0xD8 };
        byte[] endBorder = new byte[] { 0xFF, 0xD9 };
        return new MultipartBorderParser(_patternSource, startBorder, endBorder, IncomingBorder.Both);
    }
    private void ProcessChunk(ByteDataChunk dataChunk)
    {
        // Null or zero-length chunks are skipped rather than passed to the parser.
        if (dataChunk == null || dataChunk.Length <= 0)
        {
            return;
        }
        _decoder.ParseBytes(dataChunk, true, _SimpleMemoryManagerBox);
    }
}
