/*
 * An abstract layer that adds nothing and only forwards the SmartAssistantRequest to its base
 * constructor.
 */
using Gardalor.MessengerBotIntegration.DataTransferObject;

internal abstract class SmartAssistantRequestProcessorBase : SmartAssistantRequestProcessor
{
	protected SmartAssistantRequestProcessorBase(SmartAssistantRequest smartAssistantRequest) : base(smartAssistantRequest)
	{
	}
}
