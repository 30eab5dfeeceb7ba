namespace Gardalor.NewArchive
{
	/// <summary>
	/// The kind of media an archive stream holds (with ArchiveTypes and the source it names one stream of the archive).
	/// </summary>
	public enum MediaTypes
	{
		Video,
		Audio,
		JPEG,
		CODECPACK,
	}
}
