/// <summary>
/// Converts a double time value into an IScopeFactory for archive time.
/// </summary>
internal interface ITimeConverter
{
	IScopeFactory ToArchiveTime(double value);
}
