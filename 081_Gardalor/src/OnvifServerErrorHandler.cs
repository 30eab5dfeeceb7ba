using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Gardalor.ClientServer.Onvif.WcfCustomization.Faults;

/// <summary>
/// Необходимый класс для вывода ошибки Action Not Supported - http://www.onvif.org/ver10/Capabilities.wsdl.
/// </summary>
/// <remarks>
/// Реализация решения для WCF BasicHttpBinding взята
/// с https://stackoverflow.com/questions/2957465/wcf-how-to-send-an-actionnotsupported-fault и изучена
/// на примере пакетов, посылаемых onvif устройствами.
/// </remarks>
internal class OnvifServerErrorHandler : IErrorHandler
{
    public bool HandleError(Exception error) {
        try {
            var properties = OperationContext.Current?.IncomingMessageProperties;
            var remoteMessage = properties?[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            ServerErrorLog.LogInfoWithException(error, $"Error while processing request from {remoteMessage?.Address}");
        } catch (Exception logEx) {
            ServerErrorLog.LogInformation($"Can't log service exception. Cause - {logEx}\r\nOriginal exception:\r\n{error}" );
        }

        // stops ChannelDispatcher from terminating processing session
        return true;
    }

    public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
        Type errorType = error.GetType();
        if (typeof (FaultException).IsAssignableFrom(errorType)) {
            // FaultException is already handled
            return;
        }

        if (errorType == typeof (NotImplementedException)) {
            fault = FaultMessages.ActionNotSupported(version);
            return;
        }

        if (errorType == typeof(OnvifServerUnauthorizedException)) {
            var unauthorizedException = (OnvifServerUnauthorizedException)error;
            fault = FaultMessages.CreateUnauthorizedResponse(version, unauthorizedException.IsHttpAuth);
            return;
        }

        Message message = FaultMessages.CreateActionFailedResponse(version);
        fault = message;
    }
}
