/// <summary>
/// Contract for a client that runs its reading loop over a given frame source.
/// </summary>
public interface IFrameStreamClient
{
	void Run(IFrameSource source);
}
