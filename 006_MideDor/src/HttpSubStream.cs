using System.Net;
using System.Threading;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A camera stream read from one HTTP GET to ContentBase (HttpStreamProvider2's request): Connect opens it with the
/// login and password the subclass gives, ReadStream reads the response stream until the stream is stopped.
/// The names the IQinVision snapshot driver (MjpegSubStreamBase4, SnapshotSubStream) calls.
/// </summary>
public abstract class HttpSubStream : HttpStreamProvider2
{
    public HttpSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected int hostPort { get => port; set => port = value; }

    protected virtual string GetLogin() => conParams.Login;

    protected virtual string GetPassword() => conParams.Password;

    protected virtual bool Connect(CancellationToken stopProcess)
    {
        credentials = new NetworkCredential(GetLogin(), GetPassword());
        return base.OpenStream(stopProcess);
    }

    protected abstract void ReadStream(CancellationToken stopProcess);

    protected override bool OpenStream(CancellationToken token) => Connect(token);

    protected override void PlaybackLoop(CancellationToken token) => ReadStream(token);

    protected void PushRawFrame(RawFrame frame) => PushFrame(frame);
}
