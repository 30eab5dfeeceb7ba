/*
 * Streams MJPEG video and optional PCM audio from a camera. Connect builds a VideoStreamClient,
 * Subscribe registers two callbacks on it, and each callback turns a received buffer into a raw
 * frame that is raised to listeners. Connect must run before Subscribe, because Subscribe uses the
 * Client that Connect creates. Disconnect releases that client and clears the field. The sound
 * flag in the connection parameters both picks the stream type requested and gates the audio
 * callback.
 */
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;
using System;

/// <summary>
/// Базовый класс для 2M - камер.
/// Переопределяет метод формирования RAW - кадра из подключения.
/// </summary>
public abstract class AudioVideoStreamBase : FrameProviderBase2
{
    /// <summary>
    /// Подключение к камере.
    /// </summary>
    protected VideoStreamClient Client;

    /// <summary>
    /// Инстанцирует новый экземпляр подключения к камере.
    /// </summary>
    /// <param name="conParams">Параметры подключения.</param>
    /// <param name="subParams">Параметры субпотока.</param>
    public AudioVideoStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    : base(conParams, subParams) { }

    /// <inheritdoc />
    protected override bool Connect()
    {
        // Each connect gets new stream and channel identifiers and resets both counters, so frames
        // after a reconnect start a fresh sequence at index zero.
        StreamId = Guid.NewGuid();
        FrameIndex = 0L;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0L;

        // With sound on, the client asks for a combined audio-video stream; otherwise it asks for
        // video only.
        if (conParams.IsSoundOn)
            Client = new VideoStreamClient(CameraCredentials,
                Host, Port, conParams.IsNarrow,
                B2StreamType.AudioVideo, "4", conParams.IsIpv6Enabled);
        else
            Client = new VideoStreamClient(CameraCredentials,
                Host, Port, conParams.IsNarrow,
                B2StreamType.Video, "4", conParams.IsIpv6Enabled);

        return Client.Connect();
    }

    /// <inheritdoc />
    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.Disconnect();
                Client = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared even when Disconnect throws, so a repeated Disconnect skips the
            // failed client instead of calling it again.
            Client = null;
            throw;
        }
    }

    /// <inheritdoc />
    protected override void Subscribe()
    {
        Client.Subscribe(OnVideoData, OnAudioData);
    }
    private void OnVideoData(byte[] b)
    {
        if (b == null || b.Length == 0)
            return;
        // Only buffers that begin with the JPEG start-of-image marker are raised as MJPEG frames;
        // any other buffer is dropped silently.
        if (b[0] == 0xFF && b[1] == 0xD8)
        {
            RawMJPEGFrame c = new RawMJPEGFrame();
            PrepareFrame(c);
            c.UndecodedRefData = ReferencedBytes.CreateReferencedBytesFrom(b);
            RaiseVideoFrame(c);
        }
    }
    private void OnAudioData(byte[] b)
    {
        // Audio is dropped while sound is off, even if the client delivers it.
        if (b == null || b.Length == 0 || !conParams.IsSoundOn)
            return;
        RawPCMFrame c = new RawPCMFrame(ReferencedBytes.CreateReferencedBytesFrom(b), 8000, 16, 1, GBitOrder.lowBitsFirst);
        PrepareFrame(c);
        RaiseSoundFrame(c);
    }
}
