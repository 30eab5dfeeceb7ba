namespace Gardalor.Config
{
	/// <summary>
	/// When a channel records to the archive: always (hot), on events only, or both.
	/// </summary>
	public enum ChannelArchiveModes
	{
		Hot,
		OnEvents,
		Both
	}
}
