using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The base of 006's HTTP camera streams that build their own request URL (CommonNames.cs' sound-and-video, MPEG-4 and
/// JPEG bases, their drivers H264CameraStream/Mpeg4CameraStream): a driver sets the camera's address, control port,
/// path and the whole URL in its constructor; the base asks that URL (LegacyHttpCameraStream's GET, plain, then Basic,
/// then Digest) and runs the driver's loop on the response stream.
/// </summary>
public abstract class CommonCameraStream : LegacyHttpCameraStream
{
    protected string _address;
    protected int controlPort;
    protected string _pathTail;
    protected string _queryUrl;

    protected CommonCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>An authorization value of the driver's own; the drivers give none (null), so the GET goes as above.</summary>
    protected abstract string GetAuthenticationToken();

    /// <summary>A request body of the driver's own; the drivers give none (null), so the request is a GET.</summary>
    protected abstract string GetRequestPayload();

    /// <summary>Reads the response stream until the token is cancelled.</summary>
    protected abstract void LoopBody(CancellationToken cancellationToken);

    protected override bool OpenStream(CancellationToken token)
    {
        auxiliaryLabel = _queryUrl;
        return base.OpenStream(token);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        LoopBody(token);
    }
}
