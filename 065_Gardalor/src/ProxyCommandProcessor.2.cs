/*
 * Sends every command, camera commands included, through the per-server proxy path and skips the
 * base router's device-service shortcut.
 */
using Gardalor;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

public class ProxyCommandProcessor : ChannelCommandRouter
{
    public ProxyCommandProcessor(AuthInfo authInfo, IServerForChannelResolver serverForChannelResolver) : 
        base(authInfo, serverForChannelResolver)
    {
    }

    public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
    {
        ProxyExecution(command, executeAsync);
    }
}
