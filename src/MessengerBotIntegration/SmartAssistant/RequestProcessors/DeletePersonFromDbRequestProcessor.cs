/*
 * Handles a smart assistant request that calls DeletePerson. The replying base validates the JSON
 * against DeletePersonRequestParameters and deserializes it. This class gets a face client from
 * the provider on each call, passes UserAuthInfo with the parameters, and returns the untyped
 * PayloadWrapper that the base serializes as the reply.
 */
using System.Threading.Tasks;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
	internal class DeletePersonFromDbRequestProcessor : SmartAssistantReplyingRequestProcessor<DeletePersonRequestParameters, PayloadWrapper>
	{
		private readonly IFaceClientProvider _faceDataProviderResolver;

		public DeletePersonFromDbRequestProcessor(IFaceClientProvider faceDataProviderResolver, SmartAssistantRequest smartAssistantRequest, ISmartAssistantClient smartAssistantConnection) : base(smartAssistantConnection, smartAssistantRequest)
		{
			_faceDataProviderResolver = faceDataProviderResolver;
		}

		protected override async Task<PayloadWrapper> ProcessRequestAsync(DeletePersonRequestParameters requestParams)
		{
			return await _faceDataProviderResolver.GetFaceClient().DeletePerson(UserAuthInfo, requestParams);
		}
	}
}
