/*
 * Checks each incoming request that is not an operation allowed without login. It accepts HTTP
 * Digest credentials, a WS-Security UsernameToken header, or both. AfterReceiveRequest buffers the
 * message, then hands the Authorization header and the serialized Security SOAP header to their
 * validators. A failure in either validator throws OnvifServerUnauthorizedException and rejects
 * the request. When the token passes, the Security header is removed from the message that goes on
 * to dispatch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Gardalor.ClientServer.Onvif.WcfCustomization.Faults;

/// <inheritdoc cref="IDispatchMessageInspector"/>
/// <summary>
///     Ничитать
///     https://msdn.microsoft.com/en-us/library/aa717047.aspx
/// </summary>
internal class AuthMessageInspector : IDispatchMessageInspector
{
    private readonly UsernameTokenValidator _wsSecurityHeader;
    private readonly DigestAuthValidator _httpAuthHeader;

    public AuthMessageInspector(string passwordHash) {
        _wsSecurityHeader = new UsernameTokenValidator(passwordHash);
        _httpAuthHeader = new DigestAuthValidator(passwordHash);
    }

    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext) {
        // messageCopy keeps the original for reading headers and properties, but its body is
        // drained into the buffer. That is why request is replaced with a fresh message built from
        // the buffer, so later stages still get a readable body.
        Message messageCopy = request;
        using (MessageBuffer buffer = request.CreateBufferedCopy(Int32.MaxValue))
            request = buffer.CreateMessage(); // Replace the original message with a copy

        if (IsOptionalOnvifRequest(messageCopy.Headers.Action)) {
            return null;
        }

        var httpRequestProperty = ((HttpRequestMessageProperty) messageCopy.Properties[HttpRequestMessageProperty.Name]);
        string httpAuthHeader = httpRequestProperty.Headers[HttpRequestHeader.Authorization];
        bool isHttpAuth = httpAuthHeader != null;

        int wsHeaderPosition = messageCopy.Headers.FindHeader(
            "Security",
            "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"
        );
        bool isWsAuth = wsHeaderPosition != -1;

        // With neither credential, the rejection is flagged as HTTP, so the reply carries a Digest
        // challenge.
        if (!isHttpAuth && !isWsAuth) {
            throw new OnvifServerUnauthorizedException("No auth header provided", isHttpAuth: true);
        }

        if (isHttpAuth) {
            _httpAuthHeader.ValidateDigestAuthorization(httpAuthHeader);
        }

        if (!isWsAuth) {
            return null;
        }

        using (var stringWriter = new StringWriter()) {
            using (var writer = new XmlTextWriter(stringWriter))
                messageCopy.Headers.WriteHeader(wsHeaderPosition, writer);

            string header = stringWriter.ToString();
            _wsSecurityHeader.ValidateUsernameToken(header);
        }

        // Delete the Security header from the message
        request.Headers.RemoveAt(wsHeaderPosition);
        return null;
    }

    private static bool IsOptionalOnvifRequest(string action) {
        if (String.IsNullOrEmpty(action)) {
            return false;
        }

        int slashPos = action.LastIndexOf("/", StringComparison.Ordinal);
        if (slashPos == -1) {
            return false;
        }

        // For example, an action ending in "/GetServices" yields "GetServices". An action with no
        // slash is never treated as optional.
        int actionPos = slashPos + "/".Length;
        string actionPart = action.Substring(actionPos);

        return DeviceManagementService.IsUnauthenticatedOperation(actionPart);
    }

    public void BeforeSendReply(ref Message reply, object correlationState) {
    }
}
