/*
 * Supplies shelf images in two ways. The constructor registers a callback on the settings host,
 * and that callback stores each incoming frame. GetArchivedShelfImage returns the stored frame,
 * while GetShelfImage asks the archive viewer for its current original frame directly. Dispose
 * unregisters the callback by passing null.
 */
using System;
using Gardalor;
using Gardalor.Analysis;
using GUISDK;

internal class ArchiveFrameProvider : IShelfPhotoProvider, IDisposable
{
    private readonly ISettingsHost _settingsHost;
    private readonly ArchiveVideoViewer _archiveVideoViewer;

    /// <summary>
    /// Most recent frame delivered by the host callback; it stays null until the first frame
    /// arrives.
    /// </summary>
    private ImageData _lastFrame;

    public ArchiveFrameProvider(ISettingsHost settingsHost, ArchiveVideoViewer archiveVideoViewer)
    {
        _settingsHost = settingsHost;
        _archiveVideoViewer = archiveVideoViewer;
        _settingsHost.SetFramesHandler(OnFrameReceived);
    }

    /// <summary>
    ///   Возвращает текущий полноразмерный снимок видеопотока.
    /// </summary>
    /// <returns>Текущий кадр.</returns>
    public ImageData GetShelfImage() => _archiveVideoViewer.FindCurrentOriginalFrame();

    /// <summary>
    ///   Последний полученный кадр.
    /// </summary>
    /// <returns>Последний полученный кадр.</returns>
    public ImageData GetArchivedShelfImage()
    {
        if (_lastFrame is null)
            return null;
        // The converted frame is written back to the field, so later calls return the 24-bit copy
        // without converting again.
        if (_lastFrame.BitsPerPixel == 32)
            _lastFrame = ImageDataTools.Convert32BitTo24(_lastFrame);
        return _lastFrame;
    }

    /// <summary>
    /// Each delivered frame replaces the previous one and is stamped with the time of receipt in
    /// UTC.
    /// </summary>
    private void OnFrameReceived(int width, int height, int stride, int bitsPerPixel, byte[] data, int size) =>
        _lastFrame = new ImageData(width, height, data, DateTime.UtcNow, size, bitsPerPixel);

    public void Dispose() => _settingsHost.SetFramesHandler(null);
}
