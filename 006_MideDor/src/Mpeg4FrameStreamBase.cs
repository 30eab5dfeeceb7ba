/*
 * HTTP MPEG-4 source. PlaybackLoop builds and resets a new Parser and reads chunks from
 * ResponseStream. ProcessChunk splits each chunk at MPEG-4 frame start bytes and feeds the pieces
 * to Parser. OnMpeg4Frame then publishes and pushes each finished frame.
 */
using Gardalor.Config;
using Gardalor.Frames.Video;
using Basic.Config;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Frames.Container;
using Basic.Frames.Video;
using Basic.GizmoClient;
using Basic.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
// HttpFrameStreamBase (nowhere) = the built HttpStreamSourceBase3: the same constructor, ResponseStream and read hook.
using HttpFrameStreamBase = HttpStreamSourceBase3;

public abstract class Mpeg4FrameStreamBase : HttpFrameStreamBase
{
    protected Mpeg4FrameAssembler2 Parser;
    
    public Mpeg4FrameStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        Parser = new Mpeg4FrameAssembler2();
        Parser.FrameReceived = new Mpeg4FrameParser7.FrameHandler(OnMpeg4Frame);
        // Reset leaves the new parser waiting for a key frame with its fixed headers in place
        // before any chunk is fed.
        Parser.Reset();

        HeaderFrameReader parser = new HeaderFrameReader(ResponseStream);

        while (!token.IsCancellationRequested)
        {
            byte[] data = parser.ReadFrame();
            if (data == null || data.Length == 0)
            {
                // A null or empty read throws, which ends the loop.
                throw new SubStreamException("Aviosys9070_Mpeg4_SubStream. Парсер возвратил пустой массив.");
            }

            ProcessChunk(data);
        }
    }
    private void ProcessChunk(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Bytes before the first start code are dropped, and a start code followed by 0xB6 takes
        // the rest of the chunk as one piece.
        List<byte[]> frames = FrameBuffer3.SplitFramesAtMarker(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));

        foreach (byte[] item in frames)
        {
            // startTicks is passed by reference, so any change the parser makes carries over to
            // the next piece and chunk.
            Parser.ProcessBuffer(item, 0, item.Length, StreamId, ref startTicks);
        }
        return;
    }

    protected void OnMpeg4Frame(RawMPEG4Frame frame)
    {
        PublishRawFrame(frame);
        this.PushFrame(frame);
    }
}
