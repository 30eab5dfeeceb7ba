/*
 * Streams JPEG images from /image1 for stream type 0 and from /image2 otherwise. Only chunks whose
 * content type contains 'jpeg' or 'image' are handed to the frame dispatcher.
 */
using System.Collections.Generic;
using System.Globalization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class JpegImageStream : ArchivePlaybackStreamBase
{
    public JpegImageStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        return "/image" + (subParams.StreamType == (StreamTypes)0 ? 1 : 2).ToString(CultureInfo.InvariantCulture);
    }

    protected override void ProcessFrame(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        if (contentType.Contains("jpeg") || contentType.Contains("image"))
        {
            FrameDispatcher.Parse(chunk, true, EncoderOptions);
        }
    }
}
