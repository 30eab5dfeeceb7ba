/*
 * Registers SessionKeepAliveProcessor for "session_keep_alive" with NeedAuth false; it adds
 * nothing to RequestProcessorBase.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "session_keep_alive", RequestProcessorType = typeof(SessionKeepAliveProcessor), NeedAuth = false)]
class SessionKeepAliveProcessor : RequestProcessorBase
{
    public SessionKeepAliveProcessor()
        : base()
    {
    }
}
