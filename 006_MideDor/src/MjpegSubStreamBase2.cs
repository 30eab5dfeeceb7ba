using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using Basic.Device.CameraService;

/// <summary>
/// Базовый класс, предоставляющий механизмы для получения JPEG видеопотока по HTTP (MJPEG)
/// и обработки данных детекции движения, переданных в кадрах
/// </summary>
public abstract class MjpegSubStreamBase2 : HttpStreamProvider6
{
    /// <summary>
    /// Вычисленная аппаратная ширина разрешения видео в пикселах
    /// </summary>
    protected double FrameWidth = default(double);
    /// <summary>
    /// Вычисленная аппаратная высота разрешения видео в пикселах
    /// </summary>
    protected double FrameHeight = default(double);
    protected MotionRegionTracker FrameSink = default(MotionRegionTracker);
    
    #region CTOR
    public MjpegSubStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }
    #endregion

    #region Override methods

    protected override bool OpenStream(CancellationToken ct)
    {
        // The tracker is rebuilt on every connect so it picks up the current FrameWidth and
        // FrameHeight; both stay 0 unless a derived class sets them first.
        FrameSink = new MotionRegionTracker(OnMotionDetected, OnNoMotionDetected, FrameWidth, FrameHeight);

        return base.OpenStream(ct);
    }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        HeaderParsingStream _jpegParser = new HeaderParsingStream(ResponseStream);
        while (ct.IsCancellationRequested == false)
        {
            // An empty or null frame means the stream broke, so it throws rather than spinning on
            // a dead connection.
            byte[] p = _jpegParser.ReadNextFrame();
            if (p == null || p.Length == 0)
            {
                throw new SubStreamException("Vivotek_Mjpeg_SubStream. Парсер возвратил пустой массив.");
            }
            DataPacketReceived(p);          
        }
    }

    private void DataPacketReceived(byte[] dataBytes)
    {
        if (dataBytes == null || dataBytes.Length == 0)
        {
            return;
        }

        // The search runs over the whole frame; only the first marker found is used.
        int jpegPredefinedHeaderIndex = ByteSearch.IndexOf2(dataBytes, ExtensionPacket.Marker, 0, dataBytes.Length);

        if (jpegPredefinedHeaderIndex != -1)
        {
            // The two bytes after the marker are a big-endian length, plus 2 for the length field
            // itself. Example: bytes 0x01 0x2C give 300 + 2 = 302.
            int payloadSize = (dataBytes[jpegPredefinedHeaderIndex + 2] << 8 & 0xFF00) + (dataBytes[jpegPredefinedHeaderIndex + 3] & 0xFF) + 2;

            HandleAnalyticDataBytes(new ExtensionPacket(dataBytes, jpegPredefinedHeaderIndex, payloadSize));
        }

        // The video frame is still published whether or not analytic data was present.
        HandleMjpegVideoFrame(dataBytes);
    }

    private void HandleAnalyticDataBytes(ExtensionPacket pars)
    {
        // Motion data is parsed from every packet that has it, but forwarded only when motion
        // detection is on for the camera.
        if (conParams.IsCamMDEnabled == true)
        {
            HandleMotionDetectionData(pars.Content.Data.Regions.Regions);
        }
    }

    private void HandleMjpegVideoFrame(byte[] dataBytes)
    {
        // check if JPeg frame - 0xFF, 0xD8 - SOI (start of image), ends with  0xFF, 0xD9 - End of Image
        if (dataBytes[0] == 255 && dataBytes[1] == 216)
        {
            RawMJPEGFrame fr = new RawMJPEGFrame();
            // The frame is published before its data is attached; this order is kept as it stands.
            FrameProviderBase3.PublishRawFrame(fr);
            fr.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(dataBytes);

            base.PushFrame(fr);
        }
    }

    /// <summary>
    /// Порция данных с именем frame
    /// </summary>
    private void HandleMotionDetectionData(List<MotionRegion5> frame)
    {
        if (frame == null || frame.Count == 0)
        {
            return;
        }

        FrameSink.UpdateRegions(frame);
    }

    
    #endregion

}
