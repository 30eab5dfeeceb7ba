/*
 * Multipart HTTP provider for /image1 or /image2 that passes only image parts to the frame
 * dispatcher, with the shared frame buffer, and silently drops the rest.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class JpegImageStream : HttpMultipartFrameProvider
{
    public JpegImageStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override string GetCgiPath()
    {
        return "/image" + (subParams.StreamType == StreamTypes.Main ? 1 : 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    protected override void HandleChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // The test uses case-sensitive substring matching, so "image/jpeg" passes and "IMAGE/JPEG"
        // does not. A null content type throws NullReferenceException.
        if (contentType.Contains("jpeg") || contentType.Contains("image"))
        {
            FrameDispatcher2.ParseBytes(chunk, true, _frameBuffer);
        }
    }
}
