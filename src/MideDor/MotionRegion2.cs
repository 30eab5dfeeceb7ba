#region .NET Directives
#endregion

namespace MideDor
{
    /// <summary>
    /// Класс описывает зону активности детектора движения.
    /// </summary>
    public class MotionRegion2
    {

        /// <summary>
        /// Size of the camera's motion-zone coordinate grid. Zone coordinates are divided by these
        /// values to normalize them to 0..1.
        /// </summary>
        public static double FrameWidth = 320D;
        public static double FrameHeight = 240D;

        // Координаты левого верхнего угла зоны.
        public readonly double Left;
        public readonly double Top;

        // Координаты правого нижнего угла зоны.
        public readonly double Right;
        public readonly double Bottom;

        // Ширина и высота зоны.
        public readonly double Width;
        public readonly double Height;

        /// <summary>
        /// Width and Height are derived from the corners and are not checked, so inverted corners
        /// give negative sizes.
        /// </summary>
        public MotionRegion2(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;

            Width = Right - Left;
            Height = Bottom - Top;
        }

    }
}
