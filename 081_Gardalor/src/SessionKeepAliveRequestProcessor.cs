/*
 * Registers "session_keep_alive" as a request that needs no authentication. The empty constructor
 * adds nothing, so all handling comes from the base class.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Common.Client;
using Gardalor.Common;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "session_keep_alive",
    RequestProcessorType = typeof (SessionKeepAliveRequestProcessor))]
class SessionKeepAliveRequestProcessor : RequestProcessorBase
{
    public SessionKeepAliveRequestProcessor()
    {
    }
}
