using System.Windows;

namespace Gardalor.Analysis
{
    /// <summary>The queue and crowd counters' geometry of motion objects: an object's bounding box in motion map cells, a box's area.</summary>
    public static class MotionObjectGeometry
    {
        public static Rect GetBounds(MotionObject motionObject)
        {
            if (motionObject.ObjectPixelsCount == 0)
                return Rect.Empty;
            return new Rect(motionObject.MinX, motionObject.MinY, motionObject.ObjectWidth, motionObject.ObjectHeight);
        }

        /// <summary>Width × height; 0 for an empty box.</summary>
        public static double GetArea(this Rect rect)
        {
            return rect.IsEmpty ? 0 : rect.Width * rect.Height;
        }

        public static int GetArea(this System.Drawing.Rectangle rect)
        {
            return rect.Width * rect.Height;
        }
    }
}
