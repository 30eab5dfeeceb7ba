/*
 * Registers the unauthenticated "session_keep_alive" request to this processor, whose body here is
 * empty.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "session_keep_alive", RequestProcessorType = typeof(SessionKeepAliveRequestProcessor), NeedAuth = false)]
class SessionKeepAliveRequestProcessor : RequestProcessorBase
{
}
