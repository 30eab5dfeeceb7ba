/// <summary>
/// The archive's run state: not started yet (Uninitialized), running (Run), stopped cleanly (Stop); Restart is read
/// back from the state file when the last run did not stop cleanly.
/// </summary>
public enum ArchiveSystemState
{
	Uninitialized,
	Run,
	Stop,
	Restart,
}
