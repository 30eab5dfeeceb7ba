/*
 * Assembles incoming bytes into MJPEG frames and publishes them. The constructor builds an
 * MjpegFrameAssembler from the inherited ReferencedBytesFactory and points its FrameAssembled
 * callback at OnMjpegFrame. Subclasses feed bytes into frameDispatcher, and each completed frame
 * goes to FrameProviderBase3.PublishRawFrame and then to base._OnImageArrived.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Gardalor.Utilities.Conversion;
using Gardalor.Streaming;
using MideDor.DevCon.KD.Basic.RTP.RTSP;
using MideDor.DevCon.KD.Basic.RTP.Core;
using Gardalor.Patrols.EventData;
using Gardalor.Patrols.EventWeb.XMLSerializers;
using Gardalor.Utilities;
using Gardalor.WebUtils;
using Gardalor.Frames;
using Gardalor.Frames.Metadata;
using Gardalor.Frames.MPEG4;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using Gardalor.Frames.H264;

public abstract class FrameProviderBase4 : FrameProviderBase3
{
    protected MjpegFrameAssembler frameDispatcher;

    public FrameProviderBase4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameDispatcher = new MjpegFrameAssembler(ReferencedBytesFactory);
        frameDispatcher.FrameAssembled = OnMjpegFrame;
    }

    protected override bool _DoPrepareHandle(CancellationToken cancel)
    {
        // Fresh Guids and zeroed timestamps make each prepared connection start a new video stream
        // and a new metadata stream.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame jpeg_frame)
    {
        FrameProviderBase3.PublishRawFrame(jpeg_frame);

        base._OnImageArrived(jpeg_frame);
    }
}
