/*
 * A WCF client message inspector that puts its stored headers at the front of every outgoing
 * request. On platforms other than Unix, it also marks WS-Security Security headers in replies as
 * understood, so WCF does not reject a reply for a mustUnderstand header it did not process.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

public class SecurityHeaderInspector : IClientMessageInspector
{
    private List<MessageHeader> _headers;
    public List<MessageHeader> Headers
    {
        get => _headers;
        set => _headers = value;
    }

    private const string WsSecurityXsd = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

    public SecurityHeaderInspector(params MessageHeader[] msgHeaders)
    {
        Headers = new List<MessageHeader>();
        if (msgHeaders != null)
        {
            Headers.AddRange(msgHeaders);
        }
    }

    public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
    {
        // Walking backwards while inserting at index 0 keeps the list order: for [A, B], B is
        // inserted, then A, giving A, B ahead of the existing headers.
        for (int i = Headers.Count - 1; i >= 0; i--)
        {
            request.Headers.Insert(0, Headers[i]);
        }

        // The request is returned as correlation state, but AfterReceiveReply never reads it.
        return request;
    }

    public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
    {
        if (Environment.OSVersion.Platform != PlatformID.Unix)
        {
            foreach (var headerInfo in reply.Headers)
            {
                // The name match ignores case, and the namespace only has to contain the
                // WS-Security schema URI.
                if (StringMatcher.EqualsIgnoreCase(headerInfo.Name, "Security") &&
                    headerInfo.Namespace.Contains(WsSecurityXsd))
                {
                    reply.Headers.UnderstoodHeaders.Add(headerInfo);
                }
            }
        }
    }
}
