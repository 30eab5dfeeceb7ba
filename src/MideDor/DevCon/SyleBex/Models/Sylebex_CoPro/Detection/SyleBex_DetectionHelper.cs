/*
 * Extends the Surveon motion detection helper, passing it the connection parameters and both
 * detection callbacks, and adds fixed right and bottom limits for motion rectangle coordinates.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Windows;
using MideDor.DevCon.Surveon.Detection;

namespace MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.Detection
{
    public class SyleBex_DetectionHelper : SurveonMotionDetectionHelper
    {
        /// <summary>
        /// Adds no logic of its own; the base constructor receives all three arguments as given.
        /// </summary>
        public SyleBex_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> proccessMDresults,
            Action processNoDetection) : base(connectionParameters, proccessMDresults, processNoDetection)
        {
        }

        /// <summary>
        /// Motion rectangles are limited to a 352 by 264 coordinate area.
        /// </summary>
        public int MaxRight => 352;

        public int MaxBottom => 264;
    }
}
