/// <summary>
/// Holds two fixed interval constants, one long and one short, typed double.
/// </summary>
static class ArchiveTimings
{
	public const double LongInterval = 30000;
	public const double ShortInterval = 5000;

}
