/*
 * Handles a smart assistant request that calls AddPerson. The replying base validates the JSON
 * against AddPersonRequestParameters and deserializes it. This class gets a face client from the
 * provider on each call, passes it the user's auth info and parameters, and returns the wrapper
 * that the base then serializes as the reply.
 */
using System.Threading.Tasks;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
	internal class AddPersonToDbRequestProcessor : SmartAssistantReplyingRequestProcessor<AddPersonRequestParameters, PayloadWrapper<AddPersonCommandResult>>
	{
		private readonly IFaceClientProvider _faceDataProviderResolver;

		public AddPersonToDbRequestProcessor(IFaceClientProvider faceDataProviderResolver, SmartAssistantRequest smartAssistantRequest, ISmartAssistantClient smartAssistantConnection) : base(smartAssistantConnection, smartAssistantRequest)
		{
			_faceDataProviderResolver = faceDataProviderResolver;
		}

		protected override async Task<PayloadWrapper<AddPersonCommandResult>> ProcessRequestAsync(AddPersonRequestParameters requestParams)
		{
			return await _faceDataProviderResolver.GetFaceClient().AddPerson(UserAuthInfo, requestParams);
		}
	}
}
