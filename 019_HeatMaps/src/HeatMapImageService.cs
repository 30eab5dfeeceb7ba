/*
 * Passes every IImageRepository call and Dispose straight to a single HeatMapImageCache. That
 * cache is built from the two readers given to the constructor, and the service keeps no state of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public class HeatMapImageService : IImageRepository, IDisposable
    {
    private readonly HeatMapImageCache _cachedPainter;

    public HeatMapImageService(Gardalor.Archiving.IArchiveEventsReader o, Gardalor.IPluginsConfigReader s)
        {
        _cachedPainter = new HeatMapImageCache(o, s);
        }

    public void Dispose()
        {
        _cachedPainter.Dispose();
        }

    public Bitmap GetHeatMap(Guid cameraId)
        {
        return _cachedPainter.GetHeatMap(cameraId);
        }

    public Bitmap FindImage(ref Guid cameraId)
        {
        // Passing cameraId by ref lets the cache's fallback write the substituted camera id back
        // to the caller.
        return _cachedPainter.FindImage(ref cameraId);
        }

    public Bitmap GetThumbnail(Guid cameraId)
        {
        return _cachedPainter.GetThumbnail(cameraId);
        }

    public Dictionary<Guid, bool> GetImageFlags()
        {
        return _cachedPainter.GetImageFlags();
        }

    public void ApplyOptions(ImageRenderParameters dialogSettings)
        {
        _cachedPainter.ApplyOptions(dialogSettings);
        }
    }
