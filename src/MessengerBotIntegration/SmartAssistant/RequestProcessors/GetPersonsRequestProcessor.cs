/*
 * Lists persons by forwarding the request parameters and the caller's authentication info to a
 * face client and returning its wrapped FacesPortion, the same result type the name search yields.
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
    class GetPersonsRequestProcessor : SmartAssistantReplyingRequestProcessor<GetPersonsRequestParameters, PayloadWrapper<FacesPortion>>
    {
        private readonly IFaceClientProvider _faceDataProviderResolver;


        /// <inheritdoc />
        public GetPersonsRequestProcessor(
            IFaceClientProvider faceDataProviderResolver, 
            SmartAssistantRequest smartAssistantRequest, 
            ISmartAssistantClient smartAssistantConnection)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            // Stored without a null check, so a null provider fails only when a request is
            // processed.
            _faceDataProviderResolver = faceDataProviderResolver;
        }


        /// <inheritdoc />
        protected override async Task<PayloadWrapper<FacesPortion>> ProcessRequestAsync(GetPersonsRequestParameters requestParams)
        {
            // This call differs from the name search only in the client method and the parameter
            // type.
            return await _faceDataProviderResolver.GetFaceClient().GetPersons(UserAuthInfo, requestParams);
        }
    }
}
