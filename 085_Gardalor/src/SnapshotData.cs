/// <summary>
/// A snapshot an ISnapshotHandler is handed; written from its callers, which name it only.
/// </summary>
internal class SnapshotData
{
}
