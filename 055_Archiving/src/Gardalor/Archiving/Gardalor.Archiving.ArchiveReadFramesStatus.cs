namespace Gardalor.Archiving
{
	public enum ArchiveReadFramesStatus
	{
		Disabled,
		Initializing,
		Downloading,
		/// <summary>
		/// Value 3 is skipped, so Finished is 4; keep this if values are stored or compared
		/// numerically.
		/// </summary>
		Finished = 4
	}
}
