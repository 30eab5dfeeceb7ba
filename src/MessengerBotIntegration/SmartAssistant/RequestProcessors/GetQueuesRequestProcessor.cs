/*
 * Answers the getqueues request by fetching queue channel data through the queue client provider
 * and returning it wrapped in PayloadWrapper. The generic base receives the client connection and
 * the request, and its type arguments fix both the parameter type the override receives and the
 * result type it must return.
 */
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Common;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes.Queues;
using System;
using System.Threading.Tasks;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    class GetQueuesRequestProcessor : SmartAssistantReplyingRequestProcessor<GetQueuesRequestParameters, PayloadWrapper<QueueChannelsData>>
    {
        private readonly IQueueClientProvider _queueDataProviderResolver;

        public GetQueuesRequestProcessor(
            IQueueClientProvider queueDataProviderResolver,
            SmartAssistantRequest smartAssistantRequest,
            ISmartAssistantClient smartAssistantConnection)
            : base(smartAssistantConnection, smartAssistantRequest)
        {
            _queueDataProviderResolver = queueDataProviderResolver;
        }

        protected override async Task<PayloadWrapper<QueueChannelsData>> ProcessRequestAsync(GetQueuesRequestParameters requestParams)
        {
            // A queue client is requested from the provider on every call rather than cached. It
            // receives the credentials the base constructor built (UserAuthInfo) along with the
            // parameters, and its result is returned unchanged.
            return await _queueDataProviderResolver
                .GetQueueClient()
                .GetQueuesAsync(UserAuthInfo, requestParams);
        }

    }
}
