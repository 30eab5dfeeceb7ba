/// <summary>
/// Each reader is created for one playback speed, passed as a double.
/// </summary>
interface IReaderFactory
{
	IMediaArchive CreateReader(double speed);
}
