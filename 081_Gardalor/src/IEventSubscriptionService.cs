/*
 * Declares a service marked for per-connection registration that handles event subscribe and
 * unsubscribe commands asynchronously. The connection controller it works with is handed in
 * through a separate attach call, not through its constructor.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

[ServiceRegMode(ServiceRegModeAttribute.Mode.PerConnection)]
internal interface IEventSubscriptionService : IService, IDisposable
{
  void AttachConnectionController(ConnectionController connectionController);

  Task SubscribeEventsAsync(SubscribeEventsCommand command);

  Task UnsubscribeEventsAsync(UnsubscribeEventsCommand command);
}
