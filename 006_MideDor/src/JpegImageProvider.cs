/*
 * Requests /image1 for multicast substreams or /image2 otherwise, and passes on only those
 * received chunks whose content type mentions jpeg or image. These go to videoSource with
 * videoCodec.
 */
using System.Collections.Generic;
using System.Globalization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Поставщик JPEG изображений.
/// </summary>
public class JpegImageProvider : HttpMediaStreamProviderBase
{
    public JpegImageProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/image" + (subParams.StreamType == Gardalor.StreamTypes.Multicast ? 1 : 2).ToString(CultureInfo.InvariantCulture);
    }

    protected override void ProcessChunk(ByteDataChunk data, string contentType, Dictionary<string, string> headers)
    {
        // The match is case-sensitive; chunks of any other content type are dropped.
        if (contentType.Contains("jpeg") || contentType.Contains("image"))
        {
            videoSource.Submit(data, true, videoCodec);
        }
    }
}
