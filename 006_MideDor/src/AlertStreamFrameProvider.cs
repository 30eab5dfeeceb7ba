/*
 * Reads a multipart HTTP stream from the camera's alert-stream path and passes each part, decoded
 * as UTF-8 text, to a motion detection helper. The helper exists only when camera motion detection
 * is enabled in the connection parameters. OpenStream builds and initializes it before the base
 * class opens the stream. ClearSources frees it before base cleanup, so the next OpenStream builds
 * a fresh one.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;

/// <summary>
/// Задача событий
/// </summary>
class AlertStreamFrameProvider : HttpStreamProviderBase
{
    private CameraStreaming.MotionDetectionHelper4 detectionHelper; // помощник детекции

    protected PsiaChannelProvider channelProvider;

    public AlertStreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Задаем разделитель частей. Библиотека ищет части по содержимому =/
        buffer.Payload = Encoding.UTF8.GetBytes("boundary");

        channelProvider = new PsiaChannelProvider(conParams, null);
    }

    protected override string GetMediaPath() =>
        $"{channelProvider.GetHttpBaseAddress}/Custom/Event/notification/alertStream";

    protected override Boolean OpenStream(CancellationToken cancellationToken)
    {
        // With motion detection off, no helper is created, and ProcessChunk decodes each part but
        // passes it nowhere.
        if (!ConParams.IsCamMDEnabled)
            return base.OpenStream(cancellationToken);

        String channel = channelProvider.GetMotionDetectionChannel();

        detectionHelper = CreateDetectionHelper(channel);
        // Initialize runs before base.OpenStream, so the helper is ready before any chunk can
        // reach ProcessChunk.
        detectionHelper.Initialize();

        return base.OpenStream(cancellationToken);
    }

    protected virtual CameraStreaming.MotionDetectionHelper4 CreateDetectionHelper(String channel) => new CameraStreaming.MotionDetectionHelper4(
        ConParams,
        OnMotionDetected,
        OnNoMotionDetected);

    protected override void ClearSources()
    {
        if (detectionHelper != null)
        {
            detectionHelper.FreeResources();
            // Setting the field to null makes ProcessChunk skip parts after cleanup and stops a
            // repeated ClearSources from freeing the helper twice.
            detectionHelper = null;
        }

        base.ClearSources();
    }

    protected override void ProcessChunk(ByteDataChunk chunk, String contentType, Dictionary<String, String> headers)
    {
        // Only the chunk's own slice is decoded, from BeginOffset for Length bytes, not the whole
        // Buffer array.
        String text = Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);

        detectionHelper?.ProcessDetectionData(text);
    }
}
