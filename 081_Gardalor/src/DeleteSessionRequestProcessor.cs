/*
 * Registers the "delete_session" request, which needs no authentication. The processor adds
 * nothing and relies fully on inherited request handling.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Common.Client;
using Gardalor.Common;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "delete_session",
    RequestProcessorType = typeof(DeleteSessionRequestProcessor))]
class DeleteSessionRequestProcessor : RequestProcessorBase
{
    public DeleteSessionRequestProcessor()
    {
    }
}
