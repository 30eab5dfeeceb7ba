/*
 * PictureSource creates its own HeatMapPicturesGenerator and passes each IPictureSource call
 * straight to it, returning its result unchanged. It owns that generator, so disposing the
 * PictureSource disposes the generator too. The file also declares contracts for a per-byte colour
 * filter and for computing motion activity over a ChannelTimeRange.
 */
using System;
using System.Collections.Generic;
using HeatMaps.Logic;
using System.Drawing;

public class PictureSource: IPictureSource, IDisposable
{
    private readonly HeatMapPicturesGenerator _tileDataProvider;

    public PictureSource()
    {
        _tileDataProvider = new HeatMapPicturesGenerator();
    }

    public void Dispose()
    {
        _tileDataProvider.Dispose();
    }

    public Bitmap GetPicture(Guid cameraId)
    {
        return _tileDataProvider.GetPicture(cameraId);
    }

    /// <summary>
    /// cameraId is passed by reference, so the generator may assign a different id, which the
    /// caller then sees.
    /// </summary>
    public Bitmap GetCameraMonthTileHeatMap(ref Guid cameraId)
    {
        return _tileDataProvider.GetCameraMonthTileHeatMap(ref cameraId);
    }

    public Bitmap GetThumbnail(Guid cameraId)
    {
        return _tileDataProvider.GetThumbnail(cameraId);
    }

    public Dictionary<Guid, bool> GetCameraStatuses()
    {
        return _tileDataProvider.GetCameraStatuses();
    }

    public void UploadParameters(HeatMapOptions parameters)
    {
        _tileDataProvider.UploadParameters(parameters);
    }
}

public interface IPictureSource : IDisposable
{
    Bitmap GetPicture(Guid cameraId);
    Bitmap GetCameraMonthTileHeatMap(ref Guid cameraId);
    Bitmap GetThumbnail(Guid cameraId);
    Dictionary<Guid, bool> GetCameraStatuses();
    void UploadParameters(HeatMapOptions parameters);
}

public interface IByteFilter
{
    byte Apply(byte[] color, double t);
}

public interface IMotionActivityProvider
{
    MotionActivity<double> ComputeMotionActivity(ChannelTimeRange range);
}
