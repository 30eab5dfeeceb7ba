/*
 * Streams video from a camera by splitting each received buffer at MPEG-4 start codes and passing
 * every piece to a frame decoder, alongside optional PCM audio. Connect runs the base connect,
 * then builds and connects a VideoStreamClient. Subscribe, which must follow Connect, registers
 * the two callbacks, and Disconnect clears the client. The sound flag picks the requested stream
 * type and gates the audio callback.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;

/// <summary>
/// Базовый класс для 2M - камер.
/// Переопределяет метод формирования RAW - кадра из подключения.
/// </summary>
public abstract class SplitFrameStreamBase : SubStreamProviderBase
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
    public SplitFrameStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams) { }

    /// <inheritdoc />
    protected override bool Connect()
    {
        // The result of the base connect is not used; success depends only on Client.Connect
        // below.
        base.Connect();

        if (conParams.IsSoundOn)
            Client = new VideoStreamClient(CameraCredentials,
                Host, Port, conParams.IsNarrow,
                B2StreamType.AudioVideo, "1", conParams.IsIpv6Enabled);
        else
            Client = new VideoStreamClient(CameraCredentials,
                Host, Port, conParams.IsNarrow,
                B2StreamType.Video, "1", conParams.IsIpv6Enabled);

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
            // Clearing the field before rethrowing stops a repeated Disconnect from calling the
            // failed client again.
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
        // Start codes for MPEG-4 are used for every buffer, whatever format the sub-stream is set
        // to.
        List<byte[]> d = FrameSplitter5.Split(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mpeg4));
        foreach (var f in d)
        {
            if (f == null || f.Length == 0)
                continue;

            // FrameIndex is passed by reference, so the decoder can advance it and the count
            // carries across pieces and buffers.
            FrameDecoder.Decode(f, 0, f.Length, StreamId, ref FrameIndex);
        }
    }
    private void OnAudioData(byte[] b)
    {
        if (b == null || b.Length == 0 || !conParams.IsSoundOn)
            return;
        RawPCMFrame c = new RawPCMFrame(ReferencedBytes.CreateReferencedBytesFrom(b), 8000, 16, 1, GBitOrder.lowBitsFirst);
        // PrepareFrame is called through the FrameProviderBase2 type name before the frame is
        // raised.
        FrameProviderBase2.PrepareFrame(c);
        RaiseSoundFrame(c);
    }
}
