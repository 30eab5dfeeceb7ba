/// <summary>Global archive fragmentation manager</summary>
public interface IArchiveDeepnessSettings
{
	/// <summary>
	/// Gets archive file fragmentation depth, measured
	///    in days, to make decision about archive freezing
	///    to free up space
	/// </summary>
	/// <returns>Archive file fragmentation depth, measured
	///    in days</returns>
	double GetArchiveMaxHoleSizeForDeepnessCalculationInDays(
		System.Guid channelId);
}
