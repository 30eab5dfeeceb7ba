/*
 * A generic grid of values stored row by row in one flat array.
 */
namespace HeatMaps.Logic
{
    public class MotionActivity<T>
    {
        public T[] Field;
        public int Width;
        public int Height;
    }
}
