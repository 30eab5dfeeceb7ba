/*
 * Reads an MxPEG stream over HTTP, where each part is cut out by its Content-Length, and splits
 * each part into a JPEG picture for the video source and, when an audio segment follows the
 * picture, an audio payload for the sound source. GetMediaPath builds the request from the
 * sub-stream parameters, and ProcessChunk handles each received part.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Basic.Protocols.Http;
using Basic.Data;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

class MobotixCamMjpegImageTransport : HttpMediaStreamProviderBase
{
    /// <summary>
    /// Static, so malformed-part errors from all instances share one throttle.
    /// </summary>
    private static readonly RateLimitedLogger ErrorReporter = new RateLimitedLogger(60000, false);

    #region Конструкторы
    public MobotixCamMjpegImageTransport(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Codec settings passed with every audio payload in ProcessChunk.
        settings = new G711ACodec();
        buffer.ParserMode = HttpParserMode.ContentLength;
    }
    #endregion

    #region Реакция на события
    protected override string GetMediaPath()
    {
        // Example: an Extra stream with the resolution not left to the camera yields this fixed
        // query plus &preview&size=<code>.
        var request = new StringBuilder("/control/faststream.jpg?stream=MxPEG&needlength&fps=0.00&framestep=1&iframerefresh=4");

        if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            request.Append("&preview");
        }

        if (!subParams.IsUsingCamResolutionSetting)
        {
            var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            request.AppendFormat("&size={0}", resolution);
        }

        return request.ToString();
    }

    protected override void ProcessChunk(ByteDataChunk body, string mime, Dictionary<string, string> headerTags)
    {
        // Parts that do not open with the JPEG start marker are dropped after a throttled error.
        if (!ByteArrayExtentions.StartsWith(body, MjpegFrameAssembler.StartMarker))
        {
            ErrorReporter.ThrottledError("MxPEG", "Unexpected format of frame packet.", false);
            return;
        }

        // A part that ends with the end marker holds only a picture and goes to video whole.
        if (ByteArrayExtentions.EndsWith(body, MjpegFrameAssembler.EndMarker))
        {
            videoSource.Submit(body, true, videoCodec);
            return;
        }

        // Otherwise the end marker directly followed by FF ED marks where the picture stops and
        // audio begins; a part without that pair is dropped.
        var audioMarkerIndex = ByteArrayExtentions.IndexOf(body, pictureEndAndAudioMarker);

        if (audioMarkerIndex == -1)
        {
            return;
        }

        // Example: BeginOffset 100 and the pair found at 600 give a picture ending at 602, so 502
        // bytes are submitted.
        var pictureEndIndex = audioMarkerIndex + MjpegFrameAssembler.EndMarker.Length;
        var lenPicture = pictureEndIndex - body.BeginOffset;

        videoSource.Submit(body.Buffer, body.BeginOffset, lenPicture, true, videoCodec);

        // Continuing the example with Length 1000: audio starts at 618 and is 1000 - 502 - 16 =
        // 482 bytes.
        var beginAudioIndex = pictureEndIndex + 16; // служебный трейлер
        var lenAudio = body.Length - lenPicture - 16;

        soundSource.PushPayload(body.Buffer, beginAudioIndex, lenAudio, settings);
    }
    // The pictures of the MxPEG parts are JPEG (FF D8 ... FF D9): the codec of the JPEG pictures, as for MJPEG.
    protected override VideoCodec2 CreateCodec()
    {
        return VideoCodec2.CreateVideoCodec(VideoStreamFormats.MJPEG, false);
    }
    #endregion

    private static readonly byte[] audioSegmentMarker = new byte[] { 0xff, 0xed };
    /// <summary>
    /// End marker plus the FF ED segment marker, searched for as one sequence.
    /// </summary>
    private static readonly byte[] pictureEndAndAudioMarker = ByteArrayExtensions.Concat2(MjpegFrameAssembler.EndMarker, audioSegmentMarker);
}
