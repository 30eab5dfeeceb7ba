/*
 * Wraps a pull point subscription client so callers can fetch queued event notifications and end
 * the subscription; the client arrives already bound to the device's subscription address.
 */
using System;
using System.Threading.Tasks;
using ParsecPlugin.Onvif.EventsCoreService;

#pragma warning disable 1591

namespace ParsecPlugin.Onvif.EventsCoreService
{
    /// <summary>
    /// Subscription manager for pull point subscriptions.
    /// </summary>
    internal class PullPointSubscriptionSession // renamed: the contract interface PullPointSubscription holds the name
    {
        private readonly PullPointSubscriptionClient _pullPointClient;

        public PullPointSubscriptionSession(PullPointSubscriptionClient pullPointClient)
        {
            _pullPointClient = pullPointClient;
        }

        public async Task<NotificationMessageHolderType[]> PullMessagesAsync()
        {
            // Asks for at most 1000 messages per call; PT14S lets the device hold the request for
            // up to 14 seconds while it waits for events, and the reply may contain none.
            var request = new PullMessagesRequest
                              {
                                  MessageLimit = 1000,
                                  Timeout = "PT14S",
                                  Any = new System.Xml.XmlElement[] { }
                              };

            var response = await _pullPointClient.PullMessagesAsync(request);
            return response.NotificationMessage;
        }

        public async Task UnsubscribeAsync()
        {
            // An empty Unsubscribe body is enough to end the subscription on the device that this
            // client points at.
            var request = new Unsubscribe { };

            await _pullPointClient.UnsubscribeAsync(request);
        }
    }
}
