/*
 * Decides whether one motion area is currently triggered, judging from a piece of motion data
 * text.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using StreamHelpers;

namespace CameraStreaming
{
	internal class MotionDetectionHelper6 : MotionAreaHelperBase
	{
		public MotionDetectionHelper6(ConnectionParameters connectionParameters, Action<System.Windows.Rect[]> areasCallback, Action resetCallback)
			: base(connectionParameters, areasCallback, resetCallback)
		{
		}

		protected override bool? _ProcessDetectionData(IAlarmArea area, string data)
		{
			// Matches this area's group entry: level=60 with threshold=50 gives true, a level
			// equal to the threshold gives false, and no entry for the area gives null.
			string pattern = $"group\\s*=\\s*{area.P0al68yoBhG()};\\s*level\\s*=\\s*(?<currentDetectionLevel>\\d+);\\s*threshold\\s*=\\s*(?<detectionLevel>\\d+)";
			Match match = Regex.Match(data, pattern);
			if (!match.Success)
			{
				return null;
			}

			int num = int.Parse(match.Groups["currentDetectionLevel"].Value);
			int num2 = int.Parse(match.Groups["detectionLevel"].Value);
			return num > num2;
		}
	}
}
