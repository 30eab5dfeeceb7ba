/*
 * Carries a grid of T values with its width, height and period.
 */
namespace HeatMaps.Common
{
    public class MotionActivity<T>
    {
        public T[] Field;
        public int Width;
        public int Height;
        public int Period;
    }
}
