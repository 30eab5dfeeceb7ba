using System;
using System.Drawing;
using GUISDK;
using ShelfFullness.Common;

/// <summary>
/// Класс контейнер для данных полигона, его свойств и результатов рассчетов заполненностей.
/// </summary>
internal sealed class ShelfZone
{
    private Threshold _thresholdNotSerialized;
    private CheckInterval _checkIntervalNotSerialized;
    private byte[] _emptyShelfImageNotSerialized;
    private Size _emptyShelfImageSizeNotSerialized;
    private int _emptyShelfImageStrideNotSerialized;
    private Size _rtSourceImageSizeNotSerialized;
    private readonly Guid _idNotSerializered;

    /// <summary>
    /// A null emptyShelf leaves the size empty, which makes EmptyShelfImage return null and fails
    /// the reference-picture check.
    /// </summary>
    public ShelfZone(ZonePolygon zonePolygon, Threshold emptynessThreshold, CheckInterval checkInterval, Gardalor.ImageData emptyShelf, Size sourceImageSize)
    {
        _idNotSerializered = zonePolygon.Id;
        Contour = zonePolygon;
        EmptinessThreshold = emptynessThreshold;
        Interval = checkInterval;
        SourceImageSize = sourceImageSize;
        if (emptyShelf == null)
        {
            EmptyShelfSize = Size.Empty;
            // An empty array rather than null, so EmptyShelfData is never null after construction.
            EmptyShelfData = new byte[] { };
            EmptyShelfImageStride = 0;
        }
        else
        {
            EmptyShelfSize = new Size(emptyShelf.Width, emptyShelf.Height);
            // The pixel array is stored as given, and EmptyShelfImage passes this same array on.
            EmptyShelfData = emptyShelf.Data;
            EmptyShelfImageStride = emptyShelf.Stride;
        }
    }

    /// <summary>
    /// Свойство, хранащее в себе картинку пустой полочки. null, если не была установлена.
    /// </summary>
    public Gardalor.ImageData EmptyShelfImage
    {
        get
        {
            // A zero size marks a missing picture, so a real picture of zero width and height also
            // reads as missing.
            if (EmptyShelfSize != Size.Empty)
            {
                // A new object with the current UTC time and 24 bits per pixel is built on every
                // read; the stride is the one saved with the data.
                return new Gardalor.ImageData(EmptyShelfSize.Width, EmptyShelfSize.Height,
                    EmptyShelfData, DateTime.UtcNow, 24, EmptyShelfImageStride);
            }

            return null;
        }
    }
    
    /// <summary>
    /// Свойство, хранащее в себе информацию о пороге заполненности.
    /// </summary>
    public Threshold EmptinessThreshold
    {
        get { return _thresholdNotSerialized; }
        set { _thresholdNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию об интервале проверки.
    /// </summary>
    public CheckInterval Interval
    {
        get { return _checkIntervalNotSerialized; }
        set { _checkIntervalNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию о данных картинки пустой полочки.
    /// </summary>
    public byte[] EmptyShelfData
    {
        get { return _emptyShelfImageNotSerialized; }
        set { _emptyShelfImageNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию о размере картинки пустой полочки.
    /// </summary>
    public Size EmptyShelfSize
    {
        get { return _emptyShelfImageSizeNotSerialized; }
        set { _emptyShelfImageSizeNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию о параметре stride в моменте сохранения картинки пустой полочки.
    /// </summary>
    public int EmptyShelfImageStride
    {
        get { return _emptyShelfImageStrideNotSerialized; }
        set { _emptyShelfImageStrideNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию о размере изображения пришедшего с камеры в моменте создания.
    /// </summary>
    public Size SourceImageSize
    {
        get { return _rtSourceImageSizeNotSerialized; }
        set { _rtSourceImageSizeNotSerialized = value; }
    }

    /// <summary>
    /// Свойство, хранащее в себе информацию о координатах точек проверяемого полигона.
    /// </summary>
    public ZonePolygon Contour { get; set; }

    /// <summary>
    /// Свойство, хранащее в себе id полигона.
    /// </summary>
    public Guid Id
    {
        get { return _idNotSerializered; }
    }

    /// <summary>
    /// Свойство, хранащее в себе название полигона.
    /// </summary>
    public string Name
    {
        // The name always comes from the current Contour, so replacing Contour renames the zone.
        get { return Contour.Name; }
    }
}
