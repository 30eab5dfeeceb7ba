/*
 * Answers a single-person lookup the same way: the parameters and the caller's authentication info
 * go to a face client, and its wrapped detailed person description becomes the reply value.
 */
using System.Threading.Tasks;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Gardalor.MessengerBotIntegration.DataTransferObject;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    /// <inheritdoc />
    class GetPersonRequestProcessor : SmartAssistantReplyingRequestProcessor<GetPersonRequestParameters, PayloadWrapper<DetailedPersonDescription>>
    {
        private readonly IFaceClientProvider _faceDataProviderResolver;


        /// <inheritdoc />
        public GetPersonRequestProcessor(
            IFaceClientProvider faceDataProviderResolver, 
            SmartAssistantRequest smartAssistantRequest, 
            ISmartAssistantClient smartAssistantConnection)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            // The base receives the connection and the request in the reverse of this
            // constructor's parameter order.
            _faceDataProviderResolver = faceDataProviderResolver;
        }


        /// <inheritdoc />
        protected override async Task<PayloadWrapper<DetailedPersonDescription>> ProcessRequestAsync(GetPersonRequestParameters requestParams)
        {
            // No client is cached here, so GetFaceClient is called anew for each processed
            // request.
            return await _faceDataProviderResolver.GetFaceClient().GetPerson(UserAuthInfo, requestParams);
        }
    }
}
