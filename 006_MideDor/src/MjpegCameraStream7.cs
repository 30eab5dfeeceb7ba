/*
 * Works like the H.264 stream, but for MJPEG. The assembler is built from ReferencedBytesFactory
 * and hands completed frames to OnMjpegFrame, which publishes them and passes them to the base.
 * Connect only starts fresh stream and metadata identifiers with zeroed timestamps.
 */
using System;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using Gardalor.Common;

using MideDor.DevCon.SimpleIP.Basic.RTP.Descriptors;
using Gardalor.Frames.Sound;
using MideDor.DevCon.SimpleIP.Basic.Deprecated;
using Basic.Deprecated;
using System.Threading;
using System.Net.Sockets;
using Basic;

public abstract class MjpegCameraStream7 : FrameProviderBase3
{
    protected MjpegFrameAssembler MjpegAssembler;

    public MjpegCameraStream7(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.MjpegAssembler = new MjpegFrameAssembler(this.ReferencedBytesFactory);

        this.MjpegAssembler._W2kgDP1ThaCbpJ0aOPfETtAaFeCb = this.OnMjpegFrame;
    }

    protected override bool Connect(CancellationToken token)
    {
        // Derived classes call this through base.Connect, so these resets happen before any
        // session is created.
        this.StreamId = Guid.NewGuid();
        this.FrameTimestamp = 0;

        this.MetadataStreamId = Guid.NewGuid();
        this.MetadataTimestamp = 0;

        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame data)
    {
        FrameProviderBase3.PublishRawFrame(data);
        base._drJpNOPQyE5ztEsb6vXd5z9w8MQ(data);
    }
}
