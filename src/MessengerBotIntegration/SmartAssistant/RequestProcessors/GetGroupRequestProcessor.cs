/*
 * Answers a group-lookup request by handing its parameters and the caller's authentication info to
 * a face client, then returns the wrapped detailed group description for the replying base
 * processor to send.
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
    class GetGroupRequestProcessor : SmartAssistantReplyingRequestProcessor<GetGroupRequestParameters, PayloadWrapper<DetailedGroupDescription>>
    {
        /// <summary>
        /// A provider is stored rather than a client, so a face client is fetched for each request.
        /// </summary>
        private readonly IFaceClientProvider _faceDataProviderResolver;


        /// <inheritdoc />
        public GetGroupRequestProcessor(
            IFaceClientProvider faceDataProviderResolver, 
            SmartAssistantRequest smartAssistantRequest, 
            ISmartAssistantClient smartAssistantConnection)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            _faceDataProviderResolver = faceDataProviderResolver;
        }


        /// <inheritdoc />
        protected override async Task<PayloadWrapper<DetailedGroupDescription>> ProcessRequestAsync(GetGroupRequestParameters requestParams)
        {
            // UserAuthInfo, inherited from the base processor, is passed first, and the awaited
            // result goes back unchanged.
            return await _faceDataProviderResolver.GetFaceClient().GetGroup(UserAuthInfo, requestParams);
        }
    }
}
