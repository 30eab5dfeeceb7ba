/*
 * Answers a query about when a person was seen. The processor receives typed
 * ShowWhenPersonSeenRequestParameters and forwards their fields, with the user's auth info, to a
 * PersonSearchService. It wraps the found results in a payload marked OK.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
	internal class ShowWhenPersonSeenRequestProcessor : SmartAssistantReplyingRequestProcessor<ShowWhenPersonSeenRequestParameters, PayloadWrapper<List<PersonSearchResult>>>
	{
		private readonly PersonSearchService _faceDetectedEventFinder;

		public ShowWhenPersonSeenRequestProcessor(
			ISmartAssistantClient smartAssistantConnection,
			Gardalor.MessengerBotIntegration.DataTransferObject.SmartAssistantRequest smartAssistantRequest,
			IMultiServerConfigProvider fullConfig,
			IArchiveServerInfoSource archiveInfoService,
			IFaceImagePreparingService framesReceiver)
			: base(smartAssistantConnection, smartAssistantRequest)
		{
			// The search service is built here from the three injected dependencies rather than
			// being injected itself.
			_faceDetectedEventFinder = new PersonSearchService(fullConfig, archiveInfoService, framesReceiver);
		}

		protected override async Task<PayloadWrapper<List<PersonSearchResult>>> ProcessRequestAsync(ShowWhenPersonSeenRequestParameters requestParams)
		{
			var result = await _faceDetectedEventFinder.FindPersonsAsync(
				requestParams.PersonId,
				requestParams.StartTimeUtc,
				requestParams.FinishTimeUtc,
				requestParams.MaxEntryCount,
				requestParams.SearchLastAppearance,
				UserAuthInfo);
			// The status is always OK with an empty error message; an exception from
			// FindPersonsAsync propagates out instead of producing an error payload.
			return new PayloadWrapper<List<PersonSearchResult>>
			{
				Code = HttpStatusCode.OK,
				ErrorMessage = string.Empty,
				Payload = result,
			};
		}
	}
}
