/*
 * Reads the multipart MxPEG stream from the camera and copies the payload that follows a marker in
 * each part into a buffer pool through FrameAssembler. The plugin uses this provider for the audio
 * slot.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Protocols.Http;

public class MxPegStream : MultipartStreamBase
{
    public MxPegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameBuffer = new BufferPool();
        MultipartBoundary.SetMode(
            HttpParserMode.Regular);
    }

    protected override string GetRequestPath()
    {
        return "/control/faststream.jpg?stream=MxPEG&needlength&fps=0";
    }

    private static readonly byte[] AudioMarker = new[]
    {
        (byte) 0xff,
        (byte) 0xd9,
        (byte) 0xff,
        (byte) 0xed
    };

    protected override void ProcessChunk(ByteDataChunk chunk, string imageHeader,
        Dictionary<string, string> headers)
    {
        // The index is treated as a position in chunk.Buffer, and parts without the marker are
        // skipped. Example: with BeginOffset 100, Length 500 and the marker at 150, data starts at
        // 168 with length 500 - 52 - 16 = 432, ending at the chunk end, 600.
        int offset = chunk.IndexOfSequence(AudioMarker);
        if (offset < 0) return;

        int preffixBarrierOffset = offset + 0x2;
        int dataOffset = preffixBarrierOffset + 16;
        int dataOffsetRawDiffernce = preffixBarrierOffset - chunk.BeginOffset;
        int dataRawLenght = chunk.Length - dataOffsetRawDiffernce - 16;

        FrameAssembler.Append(chunk.Buffer, dataOffset, dataRawLenght, FrameBuffer);
    }
}
