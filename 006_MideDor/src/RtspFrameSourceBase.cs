using System;
using System.Threading;
using Basic.Data;
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Base of the Obdalix IPC-6049 RTSP streams (PrimarySecondaryFrameProvider, IndexedCameraFrameProvider): the
/// derived stream picks the RTSP port and path in ResetSession through its path hooks, then the RTSP session of 003's
/// RtspFrameProvider is opened on host, _port and Path2. Each video packet's payload comes to OnVideoData as bytes;
/// FrameSink turns payload bytes into frames with the stream's codec from the session description.
/// </summary>
public abstract class RtspFrameSourceBase : RtspFrameProvider
{
    /// <summary>
    /// Takes payload bytes of the current video packet and hands them to the base's video decoder with the codec the
    /// camera described and the packet's RTP marker (a frame ends on a packet with the marker).
    /// </summary>
    protected sealed class VideoPayloadSink
    {
        private readonly RtspFrameSourceBase owner;

        internal VideoPayloadSink(RtspFrameSourceBase owner)
        {
            this.owner = owner;
        }

        public void TransformToFrame(byte[] buffer, int offset, int count)
        {
            if (buffer == null || count <= 0)
                return;
            owner.videoProcessor.Submit(buffer, offset, count, owner.packetEndsFrame, owner.rtpParser.RtpParser.SetupState);
        }
    }

    protected readonly VideoPayloadSink FrameSink;

    /// <summary>The camera's host name or address the session connects to (the address's host part if not set).</summary>
    protected string host;

    private bool packetEndsFrame;

    protected RtspFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameSink = new VideoPayloadSink(this);
    }

    /// <summary>
    /// The RTCP receiver reports the cameras' streams turn off: the client settings' DisableRtcpReports, which the
    /// session's RTP stream obeys.
    /// </summary>
    protected bool EnableRtcp
    {
        get { return !client.DisableRtcpReports; }
        set { client.DisableRtcpReports = !value; }
    }

    /// <summary>The RTSP port the session connects to (the TCP port of the base).</summary>
    protected int _port
    {
        get { return port; }
        set { port = value; }
    }

    /// <summary>The RTSP path the session plays (the media path of the base).</summary>
    protected string Path2
    {
        get { return auxiliaryText; }
        set { auxiliaryText = value; }
    }

    protected override string IpAddress
    {
        get { return string.IsNullOrEmpty(host) ? base.IpAddress : host; }
    }

    protected abstract string GetPrimaryPath();

    protected abstract string GetSecondaryPath();

    protected override bool OpenStream(CancellationToken token)
    {
        return ResetSession(token);
    }

    /// <summary>
    /// Opens the RTSP session on the current host, port and path; a derived stream sets them first and then calls it.
    /// </summary>
    protected virtual bool ResetSession(CancellationToken token)
    {
        return base.OpenStream(token);
    }

    protected override void OnVideoData(ByteDataChunk packet, bool marker, double timeDelta)
    {
        if (packet == null)
        {
            base.OnVideoData(packet, marker, timeDelta);
            return;
        }
        byte[] payload = new byte[packet.Length];
        Buffer.BlockCopy(packet.Buffer, packet.BeginOffset, payload, 0, packet.Length);
        packetEndsFrame = marker;
        OnVideoData(payload, marker);
    }

    /// <summary>
    /// One video packet's payload and its RTP marker; by default the whole payload goes to FrameSink.
    /// </summary>
    protected virtual void OnVideoData(byte[] buffer, bool isPrimaryStream)
    {
        FrameSink.TransformToFrame(buffer, 0, buffer.Length);
    }
}
