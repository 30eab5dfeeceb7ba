namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// How often a people counter's count is reset: never (NonStop), every 12 hours, every day or every week.
	/// </summary>
	public enum CntResetPeriodType
	{
		NonStop,
		HalfDay,
		Day,
		Week
	}
}
