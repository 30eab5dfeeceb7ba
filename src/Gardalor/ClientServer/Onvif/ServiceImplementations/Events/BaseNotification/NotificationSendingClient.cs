/*
 * A WCF client that sends Notify requests to one event consumer's endpoint. Its binding is built
 * from the consumer URI's scheme and uses the SOAP 1.2 with WS-Addressing 1.0 message version that
 * the service hosts also use.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;

namespace Gardalor.ClientServer.Onvif.ServiceImplementations.Events.BaseNotification
{
	internal class NotificationSendingClient : ClientBase<INotificationConsumer>, INotificationConsumer
	{
		public NotificationSendingClient(Uri eventConsumerUri)
			: base(CreateClientBinding(eventConsumerUri.Scheme), new EndpointAddress(eventConsumerUri))
		{
		}

		public Task NotifyAsync(Notify1 request)
		{
			return Channel.NotifyAsync(request);
		}

		/// <summary>
		/// Static because it runs inside the base constructor call, before the instance exists.
		/// </summary>
		private static Binding CreateClientBinding(string scheme)
		{
			return global::OnvifServiceHostFactory.CreateBinding(scheme, global::OnvifConstants.Soap12WsAddressing10Version);
		}
	}
}
