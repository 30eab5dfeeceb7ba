/*
 * Gives DetectionArea3 a constructor with two fixed trailing arguments.
 */
using System.Windows;

using Basic;
using Basic.Data;
using Basic.NetworkStreaming;
using Basic.Web;

using Gardalor;
	using Gardalor.Config;
	using Gardalor.Frames.Video;
	using Gardalor.IpDevices;
	using Gardalor.IpDevices.VideoContentAnalytics;
	using Gardalor.RealTimeFrameProviding;

internal class MotionDetectionArea : DetectionArea3
{
    /// <summary>
    /// The seven arguments pass through unchanged, followed by 50 and false.
    /// </summary>
    public MotionDetectionArea(int i, double d, double d2, double d3, double d4, int num, int num2)
        : base(i, d, d2, d3, d4, num, num2, 50, false)
    {
    }
}
