/*
 * Builds WCF client proxies for the ONVIF device, media, PTZ, imaging and event services, plus
 * pull-point and subscription-manager clients at caller-supplied URIs. Each method takes a new
 * binding from the stored OnvifSecurity, targets an address from the stored DeviceEndpoints or the
 * given URI, copies credentials into the proxy, then adds the security endpoint behaviors. The
 * three event-related creators then replace the binding with one that uses SOAP 1.2 with
 * WS-Addressing 1.0. Both stored objects are read at creation time, so changes to them affect only
 * clients created afterwards.
 */
using MideDor.OnvifMedia;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifPtz;
using MideDor.OnvifImaging;
using MideDor.OnvifEvents;
using System.Linq;
using System.ServiceModel.Channels;

class OnvifClientFactory
{
    private readonly DeviceEndpoints _clientAddressBinding;
    private readonly OnvifSecurity _clientCredentialBehavior;
    public DeviceEndpoints Addresses
    {
        get { return _clientAddressBinding; }
    }
    public OnvifSecurity Security
    {
        get { return _clientCredentialBehavior; }
    }

    public OnvifClientFactory(DeviceEndpoints clientAddressBinding, OnvifSecurity clientCredentialBehavior)
    {
        _clientAddressBinding = clientAddressBinding;
        _clientCredentialBehavior = clientCredentialBehavior;
    }

	public DeviceClient CreateDeviceClient()
    {
        // A new binding is built for each client, so clients never share a binding object;
        // credentials go onto ClientCredentials, while the SOAP security header is added through
        // an endpoint behavior.
        var client = new DeviceClient( _clientCredentialBehavior.CreateBinding(), _clientAddressBinding.OnvifDeviceAddress);
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);
        return client;
    }


	public MediaClient GetMediaClient()
	{
        var client = new MediaClient(_clientCredentialBehavior.CreateBinding(), _clientAddressBinding.OnvifMediaAddress);
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);
        return client;
	}

	public PTZClient CreatePtzClient()
    {
        var client = new PTZClient(_clientCredentialBehavior.CreateBinding(), _clientAddressBinding.OnvifPTZAddress);
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);
        return client;
    }

    public ImagingPortClient CreateImagingClient()
    {
        var client = new ImagingPortClient(_clientCredentialBehavior.CreateBinding(), _clientAddressBinding.OnvifIMGAddress);
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);

        return client;
    }

    public EventPortTypeClient CreateEventsClient()
    {
        var client = new EventPortTypeClient(_clientCredentialBehavior.CreateBinding(), _clientAddressBinding.OnvifEventsAddress);
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);

		// CreateBinding uses AddressingVersion.None, so here the encoding element is switched to
		// SOAP 1.2 with WS-Addressing 1.0 and the elements are placed in a fresh CustomBinding in
		// their original order, which keeps the transport last. First throws if no text encoding
		// element is present, but a binding from CreateBinding always contains one.
		var bindings = client.Endpoint.Binding.CreateBindingElements();
        var textMessageEncoding = bindings.First(x => x is TextMessageEncodingBindingElement) as TextMessageEncodingBindingElement;
		textMessageEncoding.MessageVersion = MessageVersion.Soap12WSAddressing10;

		CustomBinding customBinding = new CustomBinding();
		foreach (var bindingElement in bindings)
		{
			customBinding.Elements.Add(bindingElement);
		}

		client.Endpoint.Binding = customBinding;

		return client;
    }
    /// <summary>
    /// Does the same rebuild as CreateEventsClient for the pull-point and subscription-manager
    /// clients. It returns a new CustomBinding whose text encoding uses SOAP 1.2 with WS-Addressing
    /// 1.0 and whose other elements are carried over unchanged.
    /// </summary>
    private CustomBinding GetPullpointSubscriptionBinding(Binding binding)
    {
		var bindings = binding.CreateBindingElements();
		var textMessageEncoding = bindings.First(x => x is TextMessageEncodingBindingElement) as TextMessageEncodingBindingElement;
        textMessageEncoding.MessageVersion = MessageVersion.Soap12WSAddressing10;

        CustomBinding customBinding = new CustomBinding();
        foreach (var bindingElement in bindings)
        {
            customBinding.Elements.Add(bindingElement);
        }

        return customBinding;
    }
    public PullPointSubscriptionClient CreatePullPointClient(string uri)
    {
        // The address comes from the caller instead of DeviceEndpoints; the EndpointAddress
        // constructor throws on a null or malformed URI.
        var client = new PullPointSubscriptionClient(_clientCredentialBehavior.CreateBinding(), new System.ServiceModel.EndpointAddress(uri));
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);

        // The binding is swapped after the behaviors were added; behaviors belong to the endpoint
        // rather than the binding, so they remain in place.
        client.Endpoint.Binding = GetPullpointSubscriptionBinding(client.Endpoint.Binding);

        return client;
    }
    public SubscriptionManagerClient CreateSubscriptionManagerClient(string uri)
    {
        var client = new SubscriptionManagerClient(_clientCredentialBehavior.CreateBinding(), new System.ServiceModel.EndpointAddress(uri));
        _clientCredentialBehavior.ApplyCredentials(client.ClientCredentials);
        _clientCredentialBehavior.AddSecurityBehaviors(client.Endpoint.Behaviors);

        client.Endpoint.Binding = GetPullpointSubscriptionBinding(client.Endpoint.Binding);
        return client;
    }

}
