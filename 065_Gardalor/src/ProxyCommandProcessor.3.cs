/*
 * Routes every command, camera commands included, through ProxyExecution to the servers that own
 * its channels.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Common;

public class ProxyCommandProcessor : ServerCommandRouter
{
	public ProxyCommandProcessor(Gardalor.AuthInfo authInfo) : base(authInfo)
	{
	}

	public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
	{
		this.ProxyExecution(command, executeAsync);
	}
}
