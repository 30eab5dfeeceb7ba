using System;
using System.Collections.Generic;
using System.Windows;

namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// The people counter's settings for one channel (kept serialized in SecChannel.AnalystsSettings under the
	/// counter's id): its alert (the counting line and how people are counted) and when the count is reset.
	/// </summary>
	[Serializable]
	public class ChannelSettings
	{
		public List<AlertSettings> Alerts { get; set; }

		/// <summary>The channel resets its count by its own time and period instead of the common ones.</summary>
		public bool UseChannelResetCounterSettings { get; set; }

		/// <summary>The local time of day the count is reset at.</summary>
		public DateTime ZeroCountingTimeLocal { get; set; }

		public CntResetPeriodType CountingPeriodType { get; set; }

		/// <summary>One people-counting alert; the count reset at midnight, never by period.</summary>
		public static ChannelSettings GetDefaultSettings()
		{
			return new ChannelSettings
			{
				Alerts = new List<AlertSettings> { new AlertSettings(AlertType.PeopleCounting) },
				ZeroCountingTimeLocal = DateTime.Today,
				CountingPeriodType = CntResetPeriodType.NonStop
			};
		}
	}

	/// <summary>What an alert of the tracker watches for.</summary>
	public enum AlertType
	{
		PeopleCounting
	}

	/// <summary>How people crossing the line are told apart: one by one, or also in groups.</summary>
	public enum PeopleCountingMethod
	{
		Direct,
		Mixed
	}

	/// <summary>Which counting algorithm runs (no variant but the default is named).</summary>
	public enum PeopleCountingVariant
	{
		Default
	}

	/// <summary>How sensitive the optical flow is (no level but the default is named).</summary>
	public enum OpticalFlowSensitivity
	{
		Default
	}

	/// <summary>
	/// One alert of the tracker: for people counting, the line people cross (Points, in parts of the picture: a
	/// horizontal line across the middle by default), the size of a person (in parts of the picture) and how they are
	/// counted.
	/// </summary>
	[Serializable]
	public class AlertSettings
	{
		public AlertSettings(AlertType type)
		{
			Type = type;
			Points = new[] { new Point(0.05, 0.5), new Point(0.95, 0.5) };
			ObjWidth_PC = 0.3f;
			ObjHeight_PC = 0.3f;
			PCMethod = PeopleCountingMethod.Direct;
			IsFirstDirectionEnter_PeopleCounting = true;
		}

		public AlertType Type { get; set; }

		public Point[] Points { get; set; }

		public float ObjWidth_PC { get; set; }

		public float ObjHeight_PC { get; set; }

		public PeopleCountingMethod PCMethod { get; set; }

		/// <summary>Crossing the line in its first direction is entering.</summary>
		public bool IsFirstDirectionEnter_PeopleCounting { get; set; }

		public PeopleCountingVariant PCVariant { get; set; }

		public OpticalFlowSensitivity OFSensitivity { get; set; }

		/// <summary>The optical flow is computed over the whole picture, not only near the line.</summary>
		public bool FullFrameOpticalFlow { get; set; }
	}
}
