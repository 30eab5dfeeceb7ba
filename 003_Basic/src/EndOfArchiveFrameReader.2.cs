/// <summary>
/// Lets only an end-of-archive exception from OpenSession reach OnEndOfArchive, which signals the
/// source and aborts Run's loop. Other exceptions propagate instead of being logged, and Teardown
/// still runs.
/// </summary>
public class EndOfArchiveFrameReader : FrameStreamClient
{
	public override void TryReadFrame(out bool aborted)
	{
		aborted = false;
		try
		{
			OpenSession();
		}
		catch (Basic.Exceptions.EndOfArchiveException)
		{
			OnEndOfArchive(out aborted);
		}
		finally
		{
			Teardown();
		}
	}

	protected virtual void OnEndOfArchive(out bool aborted)
	{
		source.SignalEndOfArchive();
		aborted = true;
	}
}
