/*
 * Turns a camera's HTTP video stream into frames for one of three formats. The constructor picks
 * the payload handler and the format signature from the stream format, and BuildStreamUrl passes
 * that signature into the stream URL. OpenStream sets any requested panoramic mode before the base
 * opens the stream. PlaybackLoop creates the assembler that PushChunk feeds and whose
 * FrameReceived event calls PushFrame, so subclasses must run it before they push chunks.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Basic.Data;

using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Video.Http;
using NalUnitValidator = H264VideoCodec;
using ChunkSink = RawVideoCodec;
using FrameBuffer6 = PlainVideoCodec;

abstract class DLinkFrameProviderBase : DLinkStreamBase
{
    private FrameAssembler3 _videoFramesAssembler;

    private readonly IFrameContext _videoParser;

    private readonly string _multipartAdditionSignature;
    
    protected DLinkFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
        // A format other than H264, MPEG4 or MJPEG leaves both the handler and the signature null.
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.H264:
                // Read from the usenalunitvalidation option, with false passed as the fallback,
                // and handed to the H264 handler.
                bool useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
                _videoParser = new NalUnitValidator(useNalUnitValidation);
                _multipartAdditionSignature = "H264";
                break;

            case VideoStreamFormats.MPEG4:
                _videoParser = new ChunkSink();
                _multipartAdditionSignature = "MPEG4";
                break;

            case VideoStreamFormats.MJPEG:
                _videoParser = new FrameBuffer6();
                _multipartAdditionSignature = "MJPEG";
                break;
        }
    }

    protected override string BuildStreamUrl(string userAgentToken)
    {
        return requestBuilder.GetStreamUrl(userAgentToken, _multipartAdditionSignature, subParams.StreamType);
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // The fisheye request goes out before the video session is opened.
        if (conParams.PanoramicMode != null) 
        {
            SetPanoramicMode(conParams.PanoramicMode);
        }

        return base.OpenStream(cancelToken);
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        _videoFramesAssembler = new FrameAssembler3(memoryManager);
        _videoFramesAssembler.FrameReceived += PushFrame;
    }

    private void SetPanoramicMode(PanoramicMode panoramicMode)
    {
        // Only DLink_NIPCA_PanoramicMode carries the displaymode value. Any other type, or one
        // with an empty Url, ends the call with a ConnectionException.
        var dlinkMode = panoramicMode as DLink_NIPCA_PanoramicMode;

        if (dlinkMode == null)
        {
            throw new Basic.Exceptions.ConnectionException("Ошибка при преобразовании типа панорамного режима DLink");
        }
        
        if (string.IsNullOrEmpty(dlinkMode.Url))
        {
            throw new Basic.Exceptions.ConnectionException(string.Format("Панорманый режим {0} не содержит url", dlinkMode));
        }

        string url = string.Format(@"http://{0}/cgi-bin/fisheye.cgi?displaymode={1}", conParams.Address, dlinkMode.Url);

        // The response text is not used.
        HttpDeviceHelper.GetTextWithOptions(credentials, url, false, true, null, "\r\n", false, 15000);
    }

    protected void PushChunk(ByteDataChunk buffer)
    {
        // Each chunk goes to the assembler together with the format handler chosen in the
        // constructor.
        _videoFramesAssembler.Submit(buffer, true, _videoParser);
        
    }      
}
