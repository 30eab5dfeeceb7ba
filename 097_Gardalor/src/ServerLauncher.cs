using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Starts decoding servers (RawFrameProviderService implements it): one serving clients of any session, which takes
/// the raw frames of the server's own channels through the finder, or one serving the clients of the current session.
/// </summary>
internal interface ServerLauncher
{
	IFrameProvider CreateProvider(FrameProviderFinderBase rawFramesProviderSource);

	IFrameProvider CreateLocalProvider();
}
