namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// The length of one period of a counting report (and of the heat maps' unload period). The files name the same
	/// lengths under two forms (Minute, OneMinute, ...): both are kept, one value each length.
	/// </summary>
	public enum PeopleCountingReportPeriodDuration
	{
		NotDefined,
		Single,
		Minute,
		Hour,
		Day,
		Week,
		Month,
		OneMinute = Minute,
		OneHour = Hour,
		Hourly = Hour,
		OneDay = Day,
		OneWeek = Week,
		OneMonth = Month
	}
}
