/// <summary>
/// Groups a subscriber's request, decoded-frame listener and FPS limiter as readonly references.
/// </summary>
internal class Subscriber
{
	public readonly IFrameSubscriber Request;

	public readonly IDecodedFrameListener Frames;

	public readonly FpsLimiter Limiter;

	public Subscriber(IFrameSubscriber request, IDecodedFrameListener frames, FpsLimiter limiter)
	{
		Request = request;
		Frames = frames;
		Limiter = limiter;
	}
}
