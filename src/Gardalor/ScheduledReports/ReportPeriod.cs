using System;

namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// The span a scheduled report covers: PeriodLength back from EndTimeUtc.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ReportPeriod
	{
		public ReportPeriod(DateTime endTimeUtc, TimeSpan periodLength)
		{
			EndTimeUtc = endTimeUtc;
			PeriodLength = periodLength;
		}

		public DateTime EndTimeUtc { get; }

		public TimeSpan PeriodLength { get; }

		public DateTime StartTimeUtc => EndTimeUtc - PeriodLength;
	}
}
