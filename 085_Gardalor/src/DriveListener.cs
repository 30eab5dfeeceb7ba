/// <summary>
/// What an IDriveMediaSink registers for a drive; written from its callers, which name it only.
/// </summary>
internal class DriveListener
{
}
