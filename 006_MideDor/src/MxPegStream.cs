/*
 * Reads an MxPEG stream over HTTP, split by Content-Length, and passes only the audio that follows
 * each picture to the audio chunk handler, with the codec settings set in the constructor.
 */
using System;
using System.Collections.Generic;
using Basic.Protocols.Http;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;

public class MxPegStream : HttpImageTransport
{
    public MxPegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameBufferField = new G711ACodec();
        StreamPreambleWriter.SetHttpParserMode(HttpParserMode.ContentLengthOnly);
    }

    protected override string GetRequestUri()
    {
        return "/control/faststream.jpg?stream=MxPEG&needlength&fps=0";
    }

    protected override void ProcessMessage(ByteDataChunk body, string mime, Dictionary<string, string> headerTags)
    {

        // The picture end FF D9 directly followed by FF ED marks where audio begins; parts without
        // that sequence are dropped.
        var picBeginIndex = ByteSearch.IndexOf2(body, picBeginMarker);

        if (picBeginIndex < 0)
        {
            return;
        }

        // 16 - служебный трейлер
        var sourcePictureBeginIndex = picBeginIndex + 2;
        // Example: BeginOffset 0, marker at 500 and Length 1000 give audio from 518, 1000 - 502 -
        // 16 = 482 bytes long.
        var audioBeginIndex = sourcePictureBeginIndex + 16;
        var headerLen = sourcePictureBeginIndex - body.BeginOffset;
        var audioLen = body.Length - headerLen - 16;

        AudioChunkHandler.HandleChunk(body.Buffer, audioBeginIndex, audioLen, FrameBufferField);
    }

    private static readonly byte[] picBeginMarker = new byte[] { 0xff, 0xd9, 0xff, 0xed };
}
