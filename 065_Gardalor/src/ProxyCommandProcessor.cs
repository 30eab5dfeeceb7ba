/*
 * Sends every command through the base class's per-server proxying, camera commands included,
 * which the base ExecCommand would hand to IpDeviceCommandsService instead.
 */
using Gardalor;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

public class ProxyCommandProcessor : ServerRoutingCommandProcessor
{
	public ProxyCommandProcessor(AuthInfo authInfo, IServerForChannelResolver serverForChannelResolver) : base(
		authInfo, serverForChannelResolver)
	{
	}

	public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
	{
		ProxyExecution(command, executeAsync);
	}
}
