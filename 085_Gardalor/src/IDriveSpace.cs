/// <summary>Disk drive free space checker</summary>
internal interface IDriveSpace
{
	/// <summary>Gets disk drive bytes occupied</summary>
	/// <returns>Bytes occupied</returns>
	long GetDriveOccupiedBytes();
}
