using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;

public class MjpegStream6 : HttpMediaStreamProviderBase
{
    readonly string _videoType;
    readonly Func<string, bool> _imageContentTypeSupplyer;

    public MjpegStream6(ConnectionParameters conParams,
      SubStreamParameters subParams)
      : base(conParams, subParams)
    {
        // Both options come from AdditionalParams in the form --vtype="..." and --boundary="...";
        // a missing one yields an empty string.
        var boundary = String.Empty;
        if (!String.IsNullOrEmpty(subParams.AdditionalParams))
        {
            _videoType = videoTypeRegex.Match(subParams.AdditionalParams).Groups["vtype"].Value;
            boundary = boundaryRegex.Match(subParams.AdditionalParams).Groups["boundary"].Value;
        }

        // With no vtype given, any content type holding a common video or image word counts as
        // video.
        if (String.IsNullOrEmpty(_videoType))
        {
            _imageContentTypeSupplyer = (contentType) =>
            {
                // Matching is case-sensitive substring search, so "Image/JPEG" would not match.
                return contentType.Contains("mpeg4") || contentType.Contains("image") || contentType.Contains("h264") ||
                       contentType.Contains("video") || contentType.Contains("jpeg") || contentType.Contains("hevc");
            };
        }
        else
        {
            _imageContentTypeSupplyer = IsVideoCorrectType;
        }

        // A custom boundary replaces the default multipart separator only when one is given.
        if (!String.IsNullOrEmpty(boundary))
        {
            buffer.Payload = Encoding.UTF8.GetBytes(boundary);
        }
    }

    protected override string GetMediaPath()
    {
        // Only the path of the configured address is used; an address with no path gives an empty
        // string.
        return AddressParser.GetAddressPart(conParams.Address, AddressPart.MediaPath, String.Empty);
    }


    protected override void ProcessChunk(ByteDataChunk mediaPackage, string contentType, Dictionary<string, string> headers)
    {
        if (_imageContentTypeSupplyer(contentType))
        {
            videoSource.Submit(mediaPackage, true, videoCodec);
        }
        else if (conParams.IsSoundOn && contentType.Contains("audio"))
        {
            HandleAudioFrame(mediaPackage, contentType);
        }
    }

    #region RegExp

    static readonly Regex videoTypeRegex = new Regex(@"--vtype=""(?<vtype>.*?)""",
      RegexOptions.IgnoreCase);

    static readonly Regex boundaryRegex = new Regex(@"--boundary=""(?<boundary>.*?)""",
      RegexOptions.IgnoreCase);

    private bool IsVideoCorrectType(string contentType)
    {
        // Case-sensitive substring test against the configured vtype.
        return contentType.Contains(_videoType);
    }

    void HandleAudioFrame(ByteDataChunk mediaPackage, string contentType)
    {
        // Lowercased copy only for matching; the original content type is passed to the rate
        // parser.
        var codedType = contentType.ToLowerInvariant();
        if (codedType.Contains("pcmu") || codedType.Contains("g711"))
        {
            soundSource.PushPayload(mediaPackage, new G711UCodec());
        }
        else if (codedType.Contains("adpcm"))
        {
            // The ADPCM rate is read from the text between '/' and 'k', for example audio/adpcm32k
            // gives 32, so 32000 bit/s.
            var rate = TextParser.ExtractBetweenChars(contentType, "audio", new[] { '/' }, new[] { 'k' });

            // Int32.Parse throws if the rate field is missing or not numeric.
            soundSource.PushPayload(mediaPackage, new G726Codec(Int32.Parse(rate) * 1000 /*kbit in sec*/, GBitOrder.Msb, 8000));
        }
    }

    #endregion

}
