namespace Gardalor.Archiving
{
	public enum ArchiveReadFramesStatus
	{
		Disabled,
		Initializing,
		Downloading,
		/// <summary>
		/// Not read in this pass (the sync reader's sound worker but in forward playback at normal speed with a sound link).
		/// </summary>
		NotAllowed,
		Finished = 4
	}
}
