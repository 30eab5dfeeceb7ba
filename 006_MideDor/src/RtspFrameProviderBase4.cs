using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 RtspStreamProvider7.cs, the Caldabex Vingtor's RTSP stream, derives from it. The RTSP H.264 stream of the built
/// MideDor.H264CameraSource2 (its client's StartReceiving hands the video payloads to the H.264 depacketizer, the sound to
/// OnSoundData) with the hooks the derived stream overrides: Connect makes its client (RtspClient) on host, _port and
/// Path2 and opens it, CloseConnection closes it, HandleSoundData takes each sound payload.
/// </summary>
public abstract class RtspFrameProviderBase4 : MideDor.H264CameraSource2
{
    protected bool IsAudioEnabled;

    /// <summary>The id the derived stream registers its exchange queue and client under.</summary>
    protected Guid _streamId = Guid.NewGuid();

    protected RtspFrameProviderBase4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected RtspClientBase14 RtspClient
    {
        get { return Connection; }
        set { Connection = value; }
    }

    /// <summary>The RTSP port the derived stream's client connects to.</summary>
    protected int _port;

    protected abstract bool Connect(CancellationToken ct);

    protected abstract void CloseConnection();

    protected abstract string GetVideoUrlPath();

    protected abstract string GetAudioUrlPath();

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        return Connect(cancellationToken);
    }

    protected override void ClearSources()
    {
        CloseConnection();
    }

    protected override void OnSoundData(byte[] frameData, bool isMarker)
    {
        HandleSoundData(frameData, isMarker);
    }

    protected virtual void HandleSoundData(byte[] frameData, bool isMarker)
    {
        base.OnSoundData(frameData, isMarker);
    }
}
