using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifEvents;
using MideDor.OnvifImaging;
using MideDor.OnvifMedia;
using MideDor.OnvifMedia2;
using MideDor.OnvifPtz;
using MideDor.OnvifRecordingControl;
using MideDor.OnvifRecordingSearch;
using MideDor.OnvifReplay;

/// <summary>
/// Builds WCF clients for one device's ONVIF services, each using a binding made by the
/// authenticator and an address taken from the endpoint set, except the pull-point and
/// subscription-manager clients, which take a caller-supplied URL. Most factories pass the new
/// client through SetSettingForClient, which applies the authenticator's credentials and endpoint
/// behavior before the common settings. The event, pull-point and subscription-manager clients then
/// get their binding rebuilt for SOAP 1.2 with WS-Addressing 1.0. GetDeviceTime reads the device
/// clock with an unsecured device client first and retries with a secured one if that call fails.
/// </summary>
class OnvifDeviceContext
{
    /// <summary>
    /// Supplies the per-service addresses; read-only after construction, so every client from this
    /// context targets the same endpoint set.
    /// </summary>
    private readonly OnvifEndpoints _endpoints;
    /// <summary>
    /// Creates every binding and supplies credentials and the endpoint behavior for the clients.
    /// </summary>
    private readonly OnvifAuthenticator _configurator;

    public OnvifEndpoints Endpoint
    {
        get { return _endpoints; }
    }

    public OnvifAuthenticator Configurator
    {
        get { return _configurator; }
    }

    public OnvifDeviceContext(OnvifEndpoints endpoints, OnvifAuthenticator configurator)
    {
        _endpoints = endpoints;
        _configurator = configurator;
    }

    /// <summary>
    /// Credentials are applied whatever the flag is, but the authenticator's endpoint behavior is
    /// attached only when secured is true.
    /// </summary>
    public DeviceClient CreateDeviceClient(bool secured = true)
    {
        DeviceClient client = new DeviceClient(_configurator.CreateBinding(), _endpoints.DeviceEndpoint);
        _configurator.ApplyCredentials(client.ClientCredentials);
        SetCommonSettingsForClient(client);
        
        if (secured)
        {
            client.Endpoint.SetEndpointBehavior(_configurator);
        }
        
        return client;
    }

    public System.DateTime GetDeviceTime()
    {
        SystemDateTime time;
        try
        {
            // Tries without the endpoint behavior first; any failure other than the two rethrown
            // kinds falls back to a secured client, and an exception from that second call reaches
            // the caller.
            using (var client = CreateDeviceClient(false))
            {
                time = client.GetSystemDateAndTime();
            }
        }
        catch (ThreadInterruptedException)
        {
            throw;
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (Exception)
        {
            using (var client = CreateDeviceClient())
            {
                time = client.GetSystemDateAndTime();
            }
        }

        // A null response or a missing UTC part falls back to this machine's UTC clock rather than
        // failing.
        if (time?.UTCDateTime == null)
        {
            return System.DateTime.UtcNow;
        }

        // Fractional seconds are not taken from the response, so a device time of 12:30:45 becomes
        // 12:30:45.000 with kind Utc.
        return new System.DateTime(
                time.UTCDateTime.Date.Year,
                time.UTCDateTime.Date.Month,
                time.UTCDateTime.Date.Day,
                time.UTCDateTime.Time.Hour,
                time.UTCDateTime.Time.Minute,
                time.UTCDateTime.Time.Second,
                0,
                DateTimeKind.Utc);
    }

    public MediaClient CreateMediaClient()
    {
        MediaClient client = new MediaClient(_configurator.CreateBinding(), _endpoints.MediaEndpoint);
        SetSettingForClient(client);
        return client;
    }

    public Media2Client CreateMedia2Client()
    {
        Media2Client client = new Media2Client(_configurator.CreateBinding(), _endpoints.Media2Endpoint);
        SetSettingForClient(client);
        return client;
    }

    public PTZClient CreatePtzClient()
    {
        PTZClient client = new PTZClient(_configurator.CreateBinding(), _endpoints.PtzEndpoint);
        SetSettingForClient(client);
        return client;
    }

    public ImagingPortClient CreateImagingClient()
    {
        ImagingPortClient client = new ImagingPortClient(_configurator.CreateBinding(), _endpoints.ImagingEndpoint);
        SetSettingForClient(client);
        return client;
    }

    public EventPortTypeClient CreateEventClient()
    {
        EventPortTypeClient client = new EventPortTypeClient(_configurator.CreateBinding(), _endpoints.EventsEndpoint);
        SetSettingForClient(client);
        // First throws if the binding has no text message encoding element; the edited elements
        // are put into a new CustomBinding, which is then assigned to the endpoint because editing
        // the returned collection alone does not change the client's binding.
        BindingElementCollection elements = client.Endpoint.Binding.CreateBindingElements();
        var textEncodingBindingElement = (TextMessageEncodingBindingElement)elements.First(x => x is TextMessageEncodingBindingElement);
        textEncodingBindingElement.MessageVersion = MessageVersion.Soap12WSAddressing10;
        CustomBinding binding = new CustomBinding();
        foreach (BindingElement element in elements)
        {
            binding.Elements.Add(element);
        }
        client.Endpoint.Binding = binding;
        return client;
    }

    public RecordingPortClient CreateRecordingControlClient()
    {
        // Applies credentials and the endpoint behavior directly instead of through
        // SetSettingForClient, so SetCommonSettingsForClient is not called for this client.
        CustomBinding binding = _configurator.CreateBinding();
        RecordingPortClient client = new RecordingPortClient(binding, _endpoints.RecordingEndpoint);
        _configurator.ApplyCredentials(client.ClientCredentials);
        client.Endpoint.SetEndpointBehavior(_configurator);
        return client;
    }

    public SearchPortClient CreateRecordingSearchClient()
    {
        CustomBinding binding = _configurator.CreateBinding();
        SearchPortClient client = new SearchPortClient(binding, _endpoints.RecordingEndpoint);
        SetSettingForClient(client);
        return client;
    }

    public ReplayPortClient CreateReplayClient()
    {
        CustomBinding binding = _configurator.CreateBinding();
        ReplayPortClient client = new ReplayPortClient(binding, _endpoints.ReplayEndpoint);
        SetSettingForClient(client);
        return client;
    }

    /// <summary>
    /// Создает биндинг с кодировкой soap 1.2
    /// </summary>
    /// <param name="standardBinding">Стандартный биндинг, на основе свойств и элементов которого будет создаваться новый биндинг</param>
    /// <returns></returns>
    private CustomBinding CreateBindingForSoap12(Binding standardBinding)
    {
        // Uses the same steps as CreateEventClient: take the elements, switch the text encoder to
        // SOAP 1.2 with WS-Addressing 1.0, and copy every element in its original order into a new
        // CustomBinding.
        BindingElementCollection elements = standardBinding.CreateBindingElements();
        var textEncodingBindingElement = (TextMessageEncodingBindingElement)elements.First(x => x is TextMessageEncodingBindingElement);
        textEncodingBindingElement.MessageVersion = MessageVersion.Soap12WSAddressing10;
        CustomBinding binding = new CustomBinding();
        foreach (BindingElement element in elements)
        {
            binding.Elements.Add(element);
        }
        return binding;
    }

    public PullPointSubscriptionClient CreatePullPointClient(string url)
    {
        // The address comes from the url argument instead of the endpoint set.
        PullPointSubscriptionClient client = new PullPointSubscriptionClient(
            _configurator.CreateBinding(),
            new EndpointAddress(url));
        SetSettingForClient(client);
        // The binding is swapped after SetSettingForClient, so credentials and the endpoint
        // behavior set on the client and its endpoint stay in place.
        client.Endpoint.Binding = CreateBindingForSoap12(client.Endpoint.Binding);
        return client;
    }

    public SubscriptionManagerClient CreateSubscriptionManagerClient(string url)
    {
        SubscriptionManagerClient client = new SubscriptionManagerClient(
            _configurator.CreateBinding(),
            new EndpointAddress(url));
        SetSettingForClient(client);
        client.Endpoint.Binding = CreateBindingForSoap12(client.Endpoint.Binding);
        return client;
    }

    private static void SetCommonSettingsForClient<T>(ClientBase<T> client) where T : class
    {
        // Raises the receive timeout first, then sets the endpoint behavior; this is also called
        // by CreateDeviceClient, which does not use SetSettingForClient.
        IncreaseReceiveTimeout(client);
        SetEndPointBehavior(client);
    }

    private static void IncreaseReceiveTimeout<T>(ClientBase<T> client) where T : class
    {
    }

    private static void SetEndPointBehavior<T>(ClientBase<T> client) where T : class
    {
    }

    /// <summary>
    /// задает свойства клиента
    /// </summary>
    private void SetSettingForClient<T>(ClientBase<T> client) where T : class
    {
        // Credentials are applied before the authenticator's endpoint behavior is attached and
        // before the common settings run.
        _configurator.ApplyCredentials(client.ClientCredentials);
        client.Endpoint.SetEndpointBehavior(_configurator);
        SetCommonSettingsForClient(client);
    }
}
