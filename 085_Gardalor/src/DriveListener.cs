/// <summary>
/// What an IDriveMediaSink registers for a drive; its callers only name it.
/// </summary>
internal class DriveListener
{
}
