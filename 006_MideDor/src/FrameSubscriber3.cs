/*
 * Pairs a frame callback with the media type it wants, so that FrameReassembler calls FrameHandler
 * only for finished frames of that type.
 */
#region Using

using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Media.Storage.DataTypes;
using Gardalor.Frames.Video;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Diagnostics.EventHandling;
using Basic.EventHandling;
using Basic.Protocols.Http;

using ConfigDevices;
using Ltv_0840_ProtocolBuilding;
using Ltv_0840_ProtocolParsing;

using MideDor.DevCon.CALLEVEL.NVR.NVR_0840.Video;

#endregion

public
    class FrameSubscriber3
{
    /// <summary>
    /// Public and writable, so the callback can be replaced after construction, while the media
    /// type cannot.
    /// </summary>
    public      Action<byte[], NvrMediaFrame>                       FrameHandler;

    private     readonly    Ltv_0840_MediaType                  mediaType;
    public                  Ltv_0840_MediaType                  MediaType
    {
        get
        {
            return
                this.mediaType;
        }
    }

    public FrameSubscriber3(
        Action<byte[], NvrMediaFrame>                   frameHandler,
        Ltv_0840_MediaType                              mediaType)
    {
        this.mediaType     = mediaType;
        this.FrameHandler  = frameHandler;
    }
}
