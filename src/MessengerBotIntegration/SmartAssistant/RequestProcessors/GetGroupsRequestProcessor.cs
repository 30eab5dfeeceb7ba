/*
 * Answers a face-groups request by getting a face client from the injected provider on every call
 * and forwarding the request parameters together with the caller's auth info. The wrapped groups
 * portion comes back unchanged as the processor's result.
 */
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using System.Threading.Tasks;
using Gardalor.MessengerBotIntegration.DataTransferObject;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    internal class GetGroupsRequestProcessor : SmartAssistantReplyingRequestProcessor<GetGroupsRequestParameters, PayloadWrapper<FacesGroupsPortion>>
    {
        private readonly IFaceClientProvider _faceDataProviderResolver;

        public GetGroupsRequestProcessor(IFaceClientProvider faceDataProviderResolver, Gardalor.MessengerBotIntegration.DataTransferObject.SmartAssistantRequest smartAssistantRequest, ISmartAssistantClient smartAssistantConnection) :
            base(smartAssistantConnection, smartAssistantRequest)
        {
            _faceDataProviderResolver = faceDataProviderResolver;
        }

        protected override async Task<PayloadWrapper<FacesGroupsPortion>> ProcessRequestAsync(GetGroupsRequestParameters requestParams)
        {
            // The client is fetched per request rather than cached in the constructor, so each
            // call uses whatever client the provider returns at that moment; UserAuthInfo comes
            // from the base class.
            return await _faceDataProviderResolver.GetFaceClient().GetGroups(UserAuthInfo, requestParams);
        }
    }
}
