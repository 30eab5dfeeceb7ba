/*
 * Registers the unauthenticated "delete_session" request to this processor, whose body here is
 * empty.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "delete_session", RequestProcessorType = typeof(DeleteSessionRequestProcessor), NeedAuth = false)]
class DeleteSessionRequestProcessor : RequestProcessorBase
{

}
