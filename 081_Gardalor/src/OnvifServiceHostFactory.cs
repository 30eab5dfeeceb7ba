/*
 * Builds WCF hosts around an existing service instance, all running that one object. Endpoints use
 * a custom binding of SOAP text encoding over HTTP or HTTPS, picked from each address's scheme,
 * and share one digest-auth behavior built from the auth parameter. CreateHost exposes every
 * contract on two addresses and allows concurrent calls, while CreateSingleTypeHost exposes one
 * contract on one address and serializes calls. Adding an endpoint also turns off Expect:
 * 100-continue for its address.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Gardalor;
using Gardalor.IpDevices.Util;

// ReSharper disable once CheckNamespace
internal class OnvifServiceHostFactory
{
    public static System.ServiceModel.ServiceHost CreateHost(object serviceInstance, Type serviceType, string address,
        string secondAddress, string authParameter, MessageVersion messageVersion)
    {
        var source = new[]
        {
            serviceType
        };

        return CreateHost(serviceInstance, source, address, secondAddress, authParameter, messageVersion);
    }

    public static System.ServiceModel.ServiceHost CreateHost(object serviceInstance, Type[] serviceTypes, string address,
        string secondAddress, string authParameter, MessageVersion messageVersion)
    {
        // Passing true selects ConcurrencyMode.Multiple, so the shared instance must cope with
        // parallel calls.
        var host = CreateServiceHost(serviceInstance, true);
        var uri = new Uri(address);
        // Each address gets its own binding because the two may differ in scheme, for example http
        // first and https second.
        var secondUri = new Uri(secondAddress);
        var customBinding = CreateBinding(uri.Scheme, messageVersion);
        var secondBinding = CreateBinding(secondUri.Scheme, messageVersion);
        // One behavior instance is attached to all endpoints of this host.
        var endpointBehavior = CreateEndpointBehavior(authParameter, messageVersion);
        foreach (var serviceType in serviceTypes)
        {
            var serviceEndpoint = AddEndpoint(host, serviceType, uri, customBinding);
            var secondEndpoint = AddEndpoint(host, serviceType, secondUri, secondBinding);
            serviceEndpoint.Behaviors.Add(endpointBehavior);
            secondEndpoint.Behaviors.Add(endpointBehavior);
        }

        return host;
    }

    public static System.ServiceModel.ServiceHost CreateSingleTypeHost(object serviceInstance, Type serviceType, string address,
        string authParameter, MessageVersion messageVersion)
    {
        var source = new[]
        {
            serviceType
        };

        // Passing false selects ConcurrencyMode.Single, so requests to this instance are handled
        // one at a time.
        return CreateHostInternal(serviceInstance, source, address, authParameter, messageVersion, false);
    }

    public static System.ServiceModel.ServiceHost CreateHostInternal(object serviceInstance, Type[] serviceTypes, string address,
        string authParameter, MessageVersion messageVersion, bool allowConcurrentCalls)
    {
        var host = CreateServiceHost(serviceInstance, allowConcurrentCalls);
        var uri = new Uri(address);
        var customBinding = CreateBinding(uri.Scheme, messageVersion);
        var endpointBehavior = CreateEndpointBehavior(authParameter, messageVersion);
        foreach (var serviceType in serviceTypes)
        {
            AddEndpoint(host, serviceType, uri, customBinding).Behaviors.Add(endpointBehavior);
        }

        return host;
    }

    public static CustomBinding CreateBinding(string scheme, MessageVersion messageVersion)
    {
        // Uri.Scheme is lower-case, so every https address matches; any other scheme falls back to
        // plain HTTP transport.
        HttpTransportBindingElement httpTransportBindingElement = scheme == "https"
            ? new HttpsTransportBindingElement()
            : new HttpTransportBindingElement();
        // With keep-alive off, each request uses a fresh connection.
        httpTransportBindingElement.KeepAliveEnabled = false;
        var textMessageEncodingBindingElement = new TextMessageEncodingBindingElement
        {
            MessageVersion = messageVersion
        };

        // WCF requires the transport element last in a custom binding, so the encoder must come
        // first.
        return new CustomBinding(new BindingElement[]
        {
            textMessageEncodingBindingElement, httpTransportBindingElement
        });
    }

    private static System.ServiceModel.ServiceHost CreateServiceHost(object serviceInstance, bool allowConcurrentCalls)
    {
        // No base addresses are given, so every endpoint is added with an absolute URI.
        var serviceHost = new System.ServiceModel.ServiceHost(serviceInstance, Array.Empty<Uri>())
        {
            Description =
            {
                Name = serviceInstance.GetType().Name
            }
        };
        // A host built around an existing instance needs InstanceContextMode.Single;
        // ValidateMustUnderstand off stops unprocessed mustUnderstand SOAP headers from causing
        // faults.
        var serviceBehaviorAttribute = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
        serviceBehaviorAttribute.InstanceContextMode = InstanceContextMode.Single;
        serviceBehaviorAttribute.ValidateMustUnderstand = false;
        var concurrencyMode = allowConcurrentCalls ? ConcurrencyMode.Multiple : ConcurrencyMode.Single;
        serviceBehaviorAttribute.ConcurrencyMode = concurrencyMode;

        return serviceHost;
    }

    private static ServiceEndpoint AddEndpoint(System.ServiceModel.ServiceHost host, Type serviceType, Uri uri, Binding binding)
    {
        ServiceEndpoint serviceEndpoint = host.AddServiceEndpoint(serviceType, binding, uri);
        // ServicePointManager settings are process-wide for the URI's host and port.
        ServicePointManager.FindServicePoint(uri).Expect100Continue = false;
        return serviceEndpoint;
    }

    private static IEndpointBehavior CreateEndpointBehavior(string authParameter, MessageVersion messageVersion)
    {
        var authInspector = new AuthMessageInspector(authParameter);
        // True for the plain Soap12 version, false for Soap12WSAddressing10.
        var addressingDisabled = messageVersion.Addressing == AddressingVersion.None;
        return new DigestAuthEndpointBehavior(authInspector, addressingDisabled);
    }
}
