using System;
using System.Windows;

namespace Gardalor.Config
{
    /// <summary>A camera's field of view on a plan: the four corners its picture is drawn to (in the plan picture's pixels).</summary>
    [Serializable]
    public class CameraFieldOfView
    {
        public bool IsVisible { get; set; }

        public Point TopLeftPoint { get; set; }

        public Point TopRightPoint { get; set; }

        public Point BottomRightPoint { get; set; }

        public Point BottomLeftPoint { get; set; }
    }
}
