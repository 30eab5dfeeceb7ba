/*
 * Service contract that takes a SmartAssistantRequest and a client and returns the
 * IRequestProcessor for that request.
 */
using Gardalor;
using Gardalor.MessengerBotIntegration.DataTransferObject;

public interface ISmartAssistantRequestHandler : IService
{
    IRequestProcessor HandleSmartAssistantRequest(SmartAssistantRequest request, ISmartAssistantClient client);
}
