/*
 * Opens an ONVIF pull point event subscription on a device and wraps it in a session object.
 * CreateSubscription resolves the events service URL from the device service and builds an events
 * client with the configured user name and password. It then asks that client to create a pull
 * point subscription and builds a second client aimed at the address the device returns. Both
 * clients use the same binding factory and credentials, and the pull point client can only be made
 * after the subscription response arrives.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using ParsecPlugin.Onvif.EventsCoreService;
using OnvifSettings = ParsecPlugin.Onvif.OnvifServerSettings;
using EventServiceUrlReader = DeviceServiceResolver;
using OnvifBinding = BindingFactory;

namespace ParsecPlugin.Onvif.EventsCoreService
{
    /// <summary>
    /// Subscriber for Onvif events
    /// </summary>
    /// <see>http://www.onvif.org/onvif/ver10/events/wsdl/event.wsdl</see>
    internal class EventsSubscriber
    {
        private readonly OnvifSettings _configuration;

        public EventsSubscriber(OnvifSettings configuration)
        {
            _configuration = configuration;
        }

        public async Task<PullPointSubscriptionSession> CreateSubscription()
        {
            // The URL lookup is awaited first because the events client cannot be built without
            // it.
            var eventsClient = CreateEventPortTypeClient(await new EventServiceUrlReader(_configuration.GetDeviceService()).GetEventsUrlAsync(), _configuration.UserName, _configuration.UserPassword);
            var pullPointClient = await CreatePullPointSubscriptionClient(eventsClient, _configuration.UserName, _configuration.UserPassword);
            return new PullPointSubscriptionSession(pullPointClient);
        }

        private static EventPortTypeClient CreateEventPortTypeClient(string serviceUrl, string userName, string password)
        {
            var endpointAddress = new EndpointAddress(serviceUrl);
            // Credentials are set both on ClientCredentials and through
            // OnvifAuthentication.SetBinding; the pull point client below gets only the SetBinding
            // call.
            var client = new EventPortTypeClient(OnvifBinding.CreateNoneAddressingBinding(), endpointAddress) { ClientCredentials = { UserName = { UserName = userName, Password = password } } };
            OnvifAuthentication.SetBinding(client.Endpoint, userName, password);
            return client;
        }

        private static async Task<PullPointSubscriptionClient> CreatePullPointSubscriptionClient(EventPortTypeClient eventsClient, string userName, string password)
        {
            var pullPointSubscribtionReference = await CreatePullPointSubscribtionAsync(eventsClient);

            ParsecLogger.LogMessage(string.Format("Created subscription to {0}", pullPointSubscribtionReference.Address.Value));

            // The pull point endpoint comes from the subscription reference, so messages are
            // pulled from the address the device chose rather than from the events service URL.
            var pullPointAddress = new EndpointAddress(pullPointSubscribtionReference.Address.Value);
            var pullpointClient = new PullPointSubscriptionClient(OnvifBinding.CreateNoneAddressingBinding(), pullPointAddress);
            OnvifAuthentication.SetBinding(pullpointClient.Endpoint, userName, password);

            return pullpointClient;
        }

        private static async Task<EndpointReferenceType> CreatePullPointSubscribtionAsync(EventPortTypeClient eventsClient)
        {
            // The empty Any array sends no extra elements, and PT600S is an ISO 8601 duration
            // requesting a 600-second initial subscription lifetime.
            var request = new CreatePullPointSubscriptionRequest
                              {
                                  Any = new XmlElement[] { },
                                  InitialTerminationTime = "PT600S"
                              };

            var response = await eventsClient.CreatePullPointSubscriptionAsync(request);
            return response.SubscriptionReference;
        }
    }
}
