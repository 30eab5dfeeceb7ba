using MideDor.DevCon.Sony.Detection;

/// <summary>
/// Область детектирования.
/// </summary>
public class DetectionArea
{
    /// <summary>
    /// Тип области детектирования.
    /// </summary>
    public readonly DetectionAreaType AreaType;

    /// <summary>
    /// Координата X левого края области детектирования.
    /// </summary>
    public readonly double Left;

    /// <summary>
    /// Координата X правого края области детектирования.
    /// </summary>
    public readonly double Right;

    /// <summary>
    /// Координата Y верхнего края области детектирования.
    /// </summary>
    public readonly double Top;

    /// <summary>
    /// Координата Y нижнего края области детектирования.
    /// </summary>
    public readonly double Bottom;

    /// <summary>
    /// Ширина области детектирования.
    /// </summary>
    public readonly double Width;

    /// <summary>
    /// Высота области детектирования.
    /// </summary>
    public readonly double Height;

    /// <summary>
    /// Создание зоны детектирования.
    /// </summary>
    public DetectionArea(DetectionAreaType DetectionType, double leftBorder, double rightBorder, double topBorder, double bottomBorder)
    {
        // All fields are readonly and stored as given. ObjectDetectionProvider passes relative
        // 0..1 values.
        this.AreaType = DetectionType;
        this.Left = leftBorder;
        this.Right = rightBorder;
        this.Top = topBorder;
        this.Bottom = bottomBorder;
        // Width and Height are fixed at construction and their sign is not checked. With borders 0
        // and 1 on both axes the default zone gets Width 1 and Height 1.
        Width = rightBorder - leftBorder;
        Height = bottomBorder - topBorder;
    }

    /// <summary>
    /// Абсолютная координата X левого края зоны по умолчанию.
    /// </summary>
    public static double MinX = 1;

    /// <summary>
    /// Абсолютная координата Y верхнего края зоны по умолчанию.
    /// </summary>
    public static double MinY = 1;

    /// <summary>
    /// Абсолютная координата Y нижнего края зоны по умолчанию.
    /// </summary>
    public static double MaxY = 480;

    /// <summary>
    /// Абсолютная координата X правого края зоны по умолчанию.
    /// </summary>
    public static double MaxX = 640;
}
