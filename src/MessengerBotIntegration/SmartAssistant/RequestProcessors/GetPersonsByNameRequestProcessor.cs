/*
 * Searches persons by name: the request parameters and the caller's authentication info go to a
 * face client, and its wrapped FacesPortion is returned for the base processor to reply with.
 */
using System;
using System.Threading.Tasks;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Gardalor.MessengerBotIntegration.DataTransferObject;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    /// <inheritdoc />
    class GetPersonsByNameRequestProcessor : SmartAssistantReplyingRequestProcessor<GetPersonsByNameRequestParameters, PayloadWrapper<FacesPortion>>
    {
        /// <summary>
        /// Set once in the constructor and read only when a request is processed.
        /// </summary>
        private readonly IFaceClientProvider _faceDataProviderResolver;


        /// <inheritdoc />
        public GetPersonsByNameRequestProcessor(
            IFaceClientProvider faceDataProviderResolver, 
            SmartAssistantRequest smartAssistantRequest, 
            ISmartAssistantClient smartAssistantConnection)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            _faceDataProviderResolver = faceDataProviderResolver;
        }


        /// <inheritdoc />
        protected override async Task<PayloadWrapper<FacesPortion>> ProcessRequestAsync(GetPersonsByNameRequestParameters requestParams)
        {
            // Any exception from the client call or its task leaves this method unhandled.
            return await _faceDataProviderResolver.GetFaceClient().GetPersonsByName(UserAuthInfo, requestParams);
        }
    }
}
