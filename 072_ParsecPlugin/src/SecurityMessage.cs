/*
 * Adds a WS-Security UsernameToken header with a digest password to every outgoing request of a
 * WCF client endpoint. AddDigestCredentials builds the token with a UTC clock. It passes an
 * inspector holding that header to a behavior added to the endpoint. The inspector puts its
 * headers at the front of each request and, off Unix, marks matching Security reply headers as
 * understood.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using GUISDK.Helpers;

using ParsecPlugin.Onvif.Clients;
using UsernameSecurityHeader = MideDor.DevCon.Onvif.Core.UsernameTokenHeader;
using ClientInspectorBehavior = MideDor.DevCon.Onvif.Core.SecurityHeaderBehavior;

/// <summary>
/// Behavior для добавления заголовка Security во все запросы на стороне клиента
/// </summary>
public class ClientSecurityBehavior : IClientMessageInspector
{
    private const string WssecurityUtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

    public List<MessageHeader> Headers { get; set; }

    public ClientSecurityBehavior(params MessageHeader[] requestHeaders) 
    {
        Headers = new List<MessageHeader>();
        if (requestHeaders != null)
        {
            Headers.AddRange(requestHeaders);
        }
    }

    public object BeforeSendRequest(ref Message request, IClientChannel channel)
    {
        // Walking the list backwards while inserting at index 0 leaves the headers in list order,
        // ahead of any headers already on the request.
        for (var i = Headers.Count - 1; i >= 0; i--)
        {
            request.Headers.Insert(0, Headers[i]);
        }

        // The returned value becomes the correlation state given to AfterReceiveReply, which does
        // not use it.
        return request;
    }

    public void AfterReceiveReply(ref Message reply, object correlationState)
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            return;
        }

        foreach (var headerInfo in reply.Headers)
        {
            if (headerInfo.Name.ContainsInvariantIgnoreCase("Security") 
                && headerInfo.Namespace.Contains(WssecurityUtilityNamespace))
            {
                // A Security header marked as understood no longer makes WCF reject the reply for
                // an unprocessed mustUnderstand header.
                reply.Headers.UnderstoodHeaders.Add(headerInfo);
            }
        }
    }
}

/// <summary>
/// Helper-класс для расширения соответствующих классов
/// </summary>
internal static class EndpointBehaviorExtensions
{
    public static void AddDigestCredentials(this ServiceEndpoint endpoint, string login, string password)
    {
        Collection<IEndpointBehavior> behaviours = endpoint.GetBehaviours();
        // The token gets a delegate returning the current UTC time rather than a fixed timestamp.
        var dateTime = new Func<DateTime>(() => DateTime.UtcNow);
        var header = new UsernameSecurityHeader(login, password, dateTime, SecurityPasswordType.Digest);
        var headerRequestHeaders = new ClientInspectorBehavior(new ClientSecurityBehavior(header));
        behaviours.Add(headerRequestHeaders);
    }
}

internal static class ServiceEndpointExtensions
{
    public static Collection<IEndpointBehavior> GetBehaviours(this ServiceEndpoint endpoint)
    {
        return endpoint.Behaviors;
    }
}
