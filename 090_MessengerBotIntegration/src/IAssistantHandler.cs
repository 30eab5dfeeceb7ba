/*
 * Declares a service contract that turns a SmartAssistantRequest plus AssistantContext into an
 * AssistantResponse.
 */
using Gardalor.MessengerBotIntegration.DataTransferObject;

public interface IAssistantHandler : Gardalor.IService
{
    AssistantResponse HandleRequest(SmartAssistantRequest request, AssistantContext context);
}
