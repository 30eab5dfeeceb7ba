/// <summary>
/// Прямоугольник экрана
/// </summary>
public class ViewRectangle
{
    // Координаты окна визуализации
    public readonly double MinX; //левая
    public readonly double MaxX; //правая
    public readonly double MinY; //верхняя
    public readonly double MaxY; //нижняя

    // Координаты кадра видео
    public readonly double Width;
    public readonly double Height;

    /// <summary>
    /// Width and height come from the edges, for example (0, 320, 0, 180) gives 320 by 180.
    /// Reversed edges give negative sizes, which are not checked.
    /// </summary>
    public ViewRectangle(double left, double right, double top, double bottom)
    {
        MinX = left;
        MaxX = right;
        MinY = top;
        MaxY = bottom;
        Width = right - left;
        Height = bottom - top;
    }

    /// <summary>
    /// Y grows downward: top is MinY and Height is bottom minus top. These statics are writable by
    /// any code.
    /// </summary>
    public static double OriginX = 0.0; //Для левой координаты
    public static double OriginY = 0.0; //Для верхней координаты
    public static double DefaultWidth = 320.0; //Для правой координаты
    public static double DefaultHeight = 180.0; //Для нижней координаты
}
