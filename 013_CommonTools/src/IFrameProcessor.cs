/// <summary>
/// Frame processor contract made of three parameterless steps: Prepare, Process and Finish.
/// </summary>
public interface IReplicationFrameProcessor
{
	void Prepare();

	void Process();

	void Finish();
}
