//Прямоугольник, содержащий в себе данные о позиции и размере
public class NormalizedRect
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;

    public readonly double Width;
    public readonly double Height;

    /// <summary>
    /// Width and Height are computed once from the corners and nothing checks their order; for
    /// example, (0.1, 0.2, 0.5, 0.6) gives a size of 0.4 by 0.4, and swapped corners give negative
    /// values.
    /// </summary>
    public NormalizedRect(double minX, double minY, double maxX, double maxY)
    {
        Left = minX;
        Top = minY;
        Right = maxX;
        Bottom = maxY;

        Width = this.Right - this.Left;
        Height = this.Bottom - this.Top;
    }

    #region Statics

    /// <summary>
    /// This reference size is mutable and shared by every instance.
    /// </summary>
    public static double ReferenceWidth = 320;
    public static double ReferenceHeight = 240;

    #endregion
}
