namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// How often a people counter's count is reset: never (NonStop), every 12 hours, every day or every week
	/// (Disabled and None are NonStop under the names the analyst and the client's counter use).
	/// </summary>
	public enum CntResetPeriodType
	{
		NonStop,
		HalfDay,
		Day,
		Week,
		Disabled = NonStop,
		None = NonStop
	}
}
