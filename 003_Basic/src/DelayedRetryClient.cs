/// <summary>
/// Starts the read timeout at the 1000 initial retry delay instead of the 15000 default, so Run
/// throttles retries more tightly.
/// </summary>
public class DelayedRetryClient : FrameStreamClient
{
	public DelayedRetryClient()
	{
		readTimeout = InitialRetryDelay;
	}
}
