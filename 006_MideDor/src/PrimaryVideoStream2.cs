using System;
using System.Collections.Generic;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A Panasonic Business camera's (BB-/BL-/KX-) MJPEG stream: the camera's nph server-push JPEG resource over HTTP
/// (the nph* family of its sister NphAudioSubStream), each picture part handed on as video and a sound part, if the
/// stream carries one, as G.711 mu-law.
/// </summary>
public class PrimaryVideoStream2 : HttpMediaStreamProviderBase
{
    private readonly G711UCodec _soundCodec = new G711UCodec();

    public PrimaryVideoStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        // The stream's resolution when the channel sets one, else the camera's 640x480 (README: value chosen).
        int width = subParams.VideoResolution.Width > 0 ? subParams.VideoResolution.Width : 640;
        int height = subParams.VideoResolution.Height > 0 ? subParams.VideoResolution.Height : 480;
        return string.Format("/nphMotionJpeg?Resolution={0}x{1}&Quality=Standard", width, height);
    }

    protected override void ProcessChunk(ByteDataChunk dataChunk, string contentType, Dictionary<string, string> headers)
    {
        if (contentType.IndexOf("image", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            videoSource.Submit(dataChunk, true, videoCodec);
        }
        else if (conParams.IsSoundOn && contentType.IndexOf("audio", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            soundSource.PushPayload(dataChunk, _soundCodec);
        }
    }
}
