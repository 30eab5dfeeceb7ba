using Gardalor.ServerUpdate;

/// <summary>
/// The server's update status under the contract ServiceModule binds ServerUpdateService to
/// (besides IUpdateInfoSource): the same status for every caller.
/// </summary>
public interface FrameChannelKey
{
	ServerUpdateInfo GetServerUpdateInfo();
}
