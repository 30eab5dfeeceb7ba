/*
 * Declares a client that fetches queue channel data, wrapped in a payload, for the given
 * authorization and request parameters.
 */
using System.Threading.Tasks;
using Gardalor;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes.Queues;
using MessengerBotIntegration.SmartAssistant.RequestParameters;

public interface IQueueClient
{
    Task<PayloadWrapper<QueueChannelsData>> GetQueuesAsync(
        AuthInfo authInfo,
        GetQueuesRequestParameters requestParameters);
}
