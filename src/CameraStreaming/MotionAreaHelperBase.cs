/*
 * Reads a camera's motion windows from the text returned by a Motion group list request and turns
 * each complete one into an IAlarmArea registered with AddArea. ParseMotionAreas finds every area
 * number with GetAreaNumbers, then pulls that area's four edges with GetCoordinate, formatting
 * each pattern with the number. _SetDefaultArea instead creates a window on the device with two
 * requests and registers a default-constructed area.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;
using StreamHelpers;

namespace CameraStreaming
{
	public abstract class MotionAreaHelperBase : DetectionBaseHelper<string, IAlarmArea>
	{
		/// <summary>
		/// Captures the whole run of digits, so area M12 is read as area 12; duplicates are
		/// removed later by Distinct.
		/// </summary>
		private static readonly Regex AreaNumberRegex =
			new Regex("root.Motion.M(?<areaNumber>\\d+)", RegexOptions.Singleline);

		private static readonly string LeftPattern =
			"root.Motion.M{0}.Left=(?<coordinate>\\d+)";

		private static readonly string RightPattern =
			"root.Motion.M{0}.Right=(?<coordinate>\\d+)";

		private static readonly string TopPattern =
			"root.Motion.M{0}.Top=(?<coordinate>\\d+)";

		private static readonly string BottomPattern =
			"root.Motion.M{0}.Bottom=(?<coordinate>\\d+)";

		protected MotionAreaHelperBase(ConnectionParameters connectionParameters, Action<Rect[]> areasCallback, Action resetCallback)
			: base(connectionParameters, areasCallback, resetCallback, true)
		{
		}

		protected override void _UpdateAreaSettings()
		{
			var a = new RequestSettings(ConParams, "/axis-cgi/operator/param.cgi?action=list&group=Motion");
			string text = CgiCommandExecutor.H4xAo3p2fmH(WebRequestFactory.lGBPIp8wQsp(a));
			// A null response is a failure, while an empty one matches no area numbers, so no area
			// is added.
			if (text == null)
			{
				throw new DetectionException("Error when receiving motion detector settings");
			}

			foreach (IAlarmArea item in ParseMotionAreas(text))
			{
				AddArea(item);
			}
		}

		protected override void _SetDefaultArea()
		{
			var a = new RequestSettings(base.ConParams,
				"/axis-cgi/operator/param_authenticate.cgi?action=add&group=Motion&template=motion&Motion.M.WindowType=include&Motion.M.ImageSource=0");

			string text = CgiCommandExecutor.H4xAo3p2fmH(WebRequestFactory.lGBPIp8wQsp(a));
			// The add and the update must each answer with text containing ok in any case,
			// otherwise setting the default area fails.
			if (string.IsNullOrEmpty(text) ||
			    text.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
			{
				throw new DetectionException("Error setting the default area");
			}

			// The update addresses window M0 and sets it to the full 0 to 9999 range on both axes.
			a = new RequestSettings(base.ConParams,
				"/axis-cgi/operator/param_authenticate.cgi?action=update&Motion.M0.ImageSource=0&Motion.M0.WindowType=include&Motion.M0.Left=0&Motion.M0.Right=9999&Motion.M0.Top=0&Motion.M0.Bottom=9999&Motion.M0.Sensitivity=90&Motion.M0.History=90&Motion.M0.ObjectSize=15");

			text = CgiCommandExecutor.H4xAo3p2fmH(WebRequestFactory.lGBPIp8wQsp(a));
			if (string.IsNullOrEmpty(text) ||
			    text.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
			{
				throw new DetectionException("Error updating the default settings");
			}

			AddArea(new IAlarmArea());
		}
		internal static IEnumerable<IAlarmArea> ParseMotionAreas(string settingsText)
		{
			foreach (int item in GetAreaNumbers(settingsText))
			{
				int num = GetCoordinate(settingsText, string.Format(LeftPattern, item));
				int num2 = GetCoordinate(settingsText, string.Format(RightPattern, item));
				int num3 = GetCoordinate(settingsText, string.Format(TopPattern, item));
				int num4 = GetCoordinate(settingsText, string.Format(BottomPattern, item));
				// An area missing any one edge is skipped rather than failing the whole parse.
				if (num.Equals(-1) || num2.Equals(-1) || num3.Equals(-1) || num4.Equals(-1))
				{
					continue;
				}

				// Edges go in as left, top, right, bottom, which differs from the order they were
				// read: for M3.Left=10, Right=500, Top=20, Bottom=400 this yields area 3 with 10,
				// 20, 500, 400.
				yield return new IAlarmArea(item, num, num3, num2, num4, 9999, 9999, 50, isSizeGiven: false);
			}
		}

		private static IEnumerable<int> GetAreaNumbers(string settingsText)
		{
			IEnumerable<string> source = from Match match in AreaNumberRegex.Matches(settingsText)
				select match.Groups["areaNumber"].Value;
			return (from number in source
				select int.Parse(number)).Distinct();
		}

		private static int GetCoordinate(string text, string pattern)
		{
			// Returns -1 when the key is absent; the pattern captures digits only, so a real
			// coordinate is never negative and cannot clash with -1.
			if (!Regex.IsMatch(text, pattern, RegexOptions.Singleline))
			{
				return -1;
			}

			return int.Parse(Regex.Match(text, pattern, RegexOptions.Singleline).Groups["coordinate"].Value);
		}
	}
}
