/*
 * Builds the SOAP fault messages returned when a request fails. There are three kinds: an
 * unauthorized reply with an HTTP status and, for Digest, a fresh WWW-Authenticate challenge; an
 * action-not-supported fault; and a generic action-failed fault. Each fault nests an ONVIF error
 * subcode under a SOAP 1.2 Sender or Receiver code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net;

static class FaultMessages
{
    public static Message CreateUnauthorizedResponse(MessageVersion version, bool isHttpAuth) {
        var message = CreateMessageFault("Sender", "NotAuthorized", "Sender not Authorized", version);

        var messageProperty = new HttpResponseMessageProperty();
        // An HTTP failure answers 401 with a new challenge whose nonce is a random GUID in N
        // format, 32 hex digits without hyphens. A WS-Security failure answers 400 with no
        // challenge.
        if (isHttpAuth) {
            messageProperty.StatusCode = HttpStatusCode.Unauthorized;
            string authValue = $@"Digest realm=""Macroscop"", nonce=""{Guid.NewGuid():N}"", qop=""auth""";
            messageProperty.Headers.Add("WWW-Authenticate", authValue);
        } else {
            messageProperty.StatusCode = HttpStatusCode.BadRequest;
        }

        message.Properties.Add(HttpResponseMessageProperty.Name, messageProperty);
        return message;
    }

    public static Message ActionNotSupported(MessageVersion version) {
        return CreateMessageFault(
            "Receiver",
            "ActionNotSupported",
            "Optional Action Not Implemented",
            version
        );
    }

    public static Message CreateActionFailedResponse(MessageVersion version) => CreateMessageFault("Receiver", "Action", "Action Failed", version);

    [SuppressMessage("Microsoft.Usage", "CA2301:EmbeddableTypesInContainersRule", MessageId = "System.Xml.XmlDocument")]
    private static Message CreateMessageFault(string errorSide,
                                              string messageErrorCode,
                                              string faultString,
                                              MessageVersion version) {
        var onvifFaultCode = new FaultCode(messageErrorCode, "http://www.onvif.org/ver10/error");
        var fc = new FaultCode(errorSide, "http://www.w3.org/2003/05/soap-envelope", onvifFaultCode);
        
        var messageFault = MessageFault.CreateFault(fc, faultString);
        
        Message message = Message.CreateMessage(version, messageFault, null);

        // Headers that Message.CreateMessage added are cleared, so the fault is sent with an empty
        // header block.
        message.Headers.Clear();
        return message;
    }
}
