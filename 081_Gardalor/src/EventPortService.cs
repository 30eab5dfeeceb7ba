using System;
using System.ServiceModel;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.Config;

internal class EventPortService : IEventPortType, INotificationProducer
{
    private readonly OnvifEventListener _eventListener;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly string _plainOnvifPassword;
    private readonly int _onvifHttpPort;
    private readonly int _onvifHttpsPort;

    public EventPortService(OnvifEventListener onvifEventsDistributor, IChannelsConfigReader channelsConfigReader, string plainOnvifPassword, int onvifHttpPort, int onvifHttpsPort)
    {
        _eventListener = onvifEventsDistributor;
        _channelsConfigReader = channelsConfigReader;
        _plainOnvifPassword = plainOnvifPassword;
        _onvifHttpPort = onvifHttpPort;
        _onvifHttpsPort = onvifHttpsPort;
    }

    /// <summary>
    /// Given an empty string this yields "/onvif/events", which BuildSubscriptionAddress uses as
    /// the path prefix for every subscription.
    /// </summary>
    public static string AppendEventsPath(string c)
    {
        return $"{c}/onvif/events";
    }

    SubscribeResponse1 INotificationProducer.Subscribe(SubscribeRequest request)
    {
        // Both extractors throw ArgumentException on missing input, and new Uri throws on a
        // malformed address, so a bad request fails before any subscription is created.
        DateTime terminationTime = ExtractTerminationDateTimeUtc(request);
        Uri consumerAddress = ExtractEventConsumerUri(request);
        String subscriptionId = Guid.NewGuid().ToString();
        // The scheme of the consumer's address, not the incoming request's, selects the HTTP or
        // HTTPS port for the listening address.
        String subscriptionAddress = BuildSubscriptionAddress(consumerAddress.Scheme, "0.0.0.0", subscriptionId);
        // The subscription manager is not opened inline; its OpenAsync call is wrapped in a
        // callback passed to ExecuteOnOperationCompleted, and the response below is built without
        // waiting for it.
        OperationContextExtensions.ExecuteOnOperationCompleted(OperationContext.Current,
            () => new EventSubscriptionManager(terminationTime, _channelsConfigReader, consumerAddress, _eventListener).OpenAsync(subscriptionAddress, _plainOnvifPassword));
        String host = OperationContext.Current.IncomingMessageProperties.Via.Host;
        String externalSubscriptionAddress = BuildSubscriptionAddress(consumerAddress.Scheme, host, subscriptionId);
        SubscribeResponse1 response = ProduceSubscriptionResponse(externalSubscriptionAddress, terminationTime);
        return response;
    }

    GetCurrentMessageResponse1 INotificationProducer.GetCurrentMessage(GetCurrentMessageRequest request)
    {
        throw new NotImplementedException(nameof(INotificationProducer.GetCurrentMessage));
    }

    CreatePullPointSubscriptionResponse IEventPortType.CreatePullPointSubscription(CreatePullPointSubscriptionRequest request)
    {
        // With no requested time, the pull point lasts five minutes from now, whereas Subscribe
        // rejects an empty termination time.
        DateTime terminationTime = String.IsNullOrEmpty(request.InitialTerminationTime)
            ? DateTime.UtcNow.AddMinutes(5)
            : OnvifTimeParser.ParseDateTimeOrDuration(request.InitialTerminationTime);
        String subscriptionId = Guid.NewGuid().ToString();
        Uri via = OperationContext.Current.IncomingMessageProperties.Via;
        String subscriptionAddress =
            BuildSubscriptionAddress(via.Scheme, "0.0.0.0", subscriptionId);
        OnvifPullPointSubscription subscription = new OnvifPullPointSubscription(terminationTime, _channelsConfigReader, _eventListener);
        // Wait blocks until the pull point is open, so the address is listening before the
        // response is sent; a failure surfaces here as an AggregateException.
        subscription.OpenAsync(subscriptionAddress, _plainOnvifPassword).Wait();
        String externalSubscriptionAddress =
            BuildSubscriptionAddress(via.Scheme, via.Host,
                subscriptionId);
        AttributedURIType address = new AttributedURIType {Value = externalSubscriptionAddress};
        CreatePullPointSubscriptionResponse response = new CreatePullPointSubscriptionResponse
        {
            CurrentTime = TrimSeconds(DateTime.UtcNow),
            TerminationTime = TrimSeconds(terminationTime),
            SubscriptionReference = new EndpointReferenceType {Address = address}
        };
        return response;
    }

    Gardalor.ClientServer.Onvif.ServiceReferences.Event.Capabilities IEventPortType.GetServiceCapabilities()
    {
        throw new NotImplementedException(nameof(IEventPortType.GetServiceCapabilities));
    }

    GetEventPropertiesResponse IEventPortType.GetEventProperties(GetEventPropertiesRequest request)
    {
        throw new NotImplementedException(nameof(IEventPortType.GetEventProperties));
    }


    // Helpers
    private static DateTime ExtractTerminationDateTimeUtc(SubscribeRequest request)
    {
        // The null-conditional chain makes a missing Subscribe element count as empty, so it is
        // rejected the same way.
        String strDateTime = request.Subscribe?.InitialTerminationTime;
        if ( String.IsNullOrEmpty(strDateTime) )
            throw new ArgumentException("Subscription with infinite duration is not supported.");
        return OnvifTimeParser.ParseDateTimeOrDuration(strDateTime);
    }

    private static Uri ExtractEventConsumerUri(SubscribeRequest request)
    {
        // Any missing link from Subscribe down to Address.Value counts as an empty address and is
        // rejected.
        String strUri = request.Subscribe?.ConsumerReference?.Address?.Value;
        if ( String.IsNullOrEmpty(strUri) )
            throw new ArgumentException("Event consumer address can't be empty");
        return new Uri(strUri);
    }

    private static SubscribeResponse1 ProduceSubscriptionResponse(String externalSubscriptionAddress,
        DateTime terminationDateTimeUtc)
    {
        AttributedURIType address = new AttributedURIType
        {
            Value = externalSubscriptionAddress
        };
        EndpointReferenceType subscriptionReference = new EndpointReferenceType
        {
            Address = address
        };
        SubscribeResponse1 response = new SubscribeResponse1(new SubscribeResponse
        {
            CurrentTime = TrimSeconds(DateTime.UtcNow),
            CurrentTimeSpecified = true,
            TerminationTime = TrimSeconds(terminationDateTimeUtc),
            TerminationTimeSpecified = true,
            SubscriptionReference = subscriptionReference
        });
        return response;
    }

    private static DateTime TrimSeconds(DateTime c)
    {
        // The remainder below one second is negated so AddTicks subtracts it: with TicksPerSecond
        // of 10,000,000, ticks 12,345,678 lose 2,345,678 and become 10,000,000.
        long ticksToRemove = -(c.Ticks % TimeSpan.TicksPerSecond);
        return c.AddTicks(ticksToRemove);
    }

    private string BuildSubscriptionAddress(string scheme, string host, string subscriptionId)
    {
        // Any scheme other than https, including an unexpected one, gets the HTTP port.
        int port = scheme == Uri.UriSchemeHttps ? _onvifHttpsPort : _onvifHttpPort;
        String path = $"{EventPortService.AppendEventsPath("")}/{subscriptionId}";
        return $"{scheme}://{host}:{port}{path}";
    }
}
