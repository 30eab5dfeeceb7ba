/*
 * Connects a StreamSession3 and feeds every received chunk, together with a PlainVideoCodec, into
 * a VideoStreamDecoder that raises OnRawVideoFrame. OpenStream must set the session before
 * PlaybackLoop uses it.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Basic.Data;

public abstract class StreamFrameSourceBase : CameraStreamBase
{
    private VideoStreamDecoder _frameSource;
    protected StreamSession3 _session;
    /// <summary>
    /// One instance, created at field initialization, is passed with every chunk.
    /// </summary>
    private readonly VideoCodec2 _frameBuffer = new PlainVideoCodec();

    public StreamFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // Passes 1 where the validating source passes 2, and the port fills both port arguments.
        this._session = new StreamSession3(
                            this.ipAddress,
                            this.port,
                            this.port,
                            this.conParams.IsNarrow,
                            this.credentials, 1,
                            this.conParams.Id,
                            this.conParams.IsIpv6Enabled);

        return this._session.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            if (this._session != null)
            {
                this._session.Disconnect();
                this._session = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared before rethrowing, so the next call skips the failed session.
            this._session = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Each run gets a new decoder, subscribed before the receive loop starts.
        this._frameSource = new VideoStreamDecoder(
            this.memoryManager);

        this._frameSource.FrameReceived +=
            this.OnRawVideoFrame;

        this._session.RunReceiveLoop(
            this.OnDataReceived,
            this.OnRawDataReceived,
            cancellationToken);
    }

    protected virtual void OnDataReceived(
        ByteDataChunk dataChunk)
    {
        this._frameSource.Submit(
            dataChunk, true, this._frameBuffer);
    }

    /// <summary>
    /// Empty hook that subclasses override to see raw chunks.
    /// </summary>
    protected virtual void OnRawDataReceived(
        ByteDataChunk dataChunk)
    {
    }
}
