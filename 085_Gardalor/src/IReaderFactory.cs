/// <summary>
/// Factory contract creating a media archive reader for a given speed.
/// </summary>
interface IMediaArchiveFactory
{
	IMediaArchive CreateReader(double speed);
}
