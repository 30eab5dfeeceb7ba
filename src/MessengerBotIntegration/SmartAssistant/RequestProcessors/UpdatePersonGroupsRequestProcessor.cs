/*
 * Handles a person-group update by getting a face client and passing it the user's auth info and
 * the request parameters unchanged; the client's PayloadWrapper becomes the reply.
 */
using System.Threading.Tasks;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
	internal class UpdatePersonGroupsRequestProcessor : SmartAssistantReplyingRequestProcessor<UpdatePersonGroupRequestParameters, PayloadWrapper>
	{
		private readonly IFaceClientProvider _faceDataProviderResolver;

		public UpdatePersonGroupsRequestProcessor(
			IFaceClientProvider faceDataProviderResolver,
			Gardalor.MessengerBotIntegration.DataTransferObject.SmartAssistantRequest smartAssistantRequest,
			ISmartAssistantClient smartAssistantConnection)
			: base(smartAssistantConnection, smartAssistantRequest)
		{
			_faceDataProviderResolver = faceDataProviderResolver;
		}

		protected override async Task<PayloadWrapper> ProcessRequestAsync(UpdatePersonGroupRequestParameters requestParams)
		{
			// A face client is requested from the provider on every call and is not kept in the
			// processor.
			return await _faceDataProviderResolver.GetFaceClient().UpdatePersonGroup(UserAuthInfo, requestParams);
		}
	}
}
