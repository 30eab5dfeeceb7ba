/*
 * Pairs a media type, fixed at construction, with a public callback field that receives a byte
 * chunk and its MediaFrame; the callback can be replaced later.
 */
using System;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;

public class MediaChannel2
{
    private readonly SurveonMediaType _mediatype;
    public System.Action<Basic.Data.ByteDataChunk, MediaFrame> FrameCallback;

    public SurveonMediaType MediaType { get { return _mediatype; } }

    public MediaChannel2(SurveonMediaType mediaType, Action<Basic.Data.ByteDataChunk, MediaFrame> action)
    {
        _mediatype = mediaType;
        FrameCallback = action;
    }
}
