/// <summary>
/// A snapshot an ISnapshotHandler is handed; its callers only name it.
/// </summary>
internal class SnapshotData
{
}
