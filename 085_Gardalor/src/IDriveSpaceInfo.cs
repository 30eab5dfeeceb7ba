/// <summary>
/// Reports the number of bytes occupied on a drive.
/// </summary>
internal interface IDriveSpaceInfo
{
	long GetDriveOccupiedBytes();
}
