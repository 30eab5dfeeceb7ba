/*
 * A handler registered in Request mode. It configures an event filter, handles subscribe and
 * unsubscribe commands, and is disposable.
 */
using System;
using Gardalor;
using Gardalor.Network.WebSockets.Dto;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Request)]
internal interface IEventSubscriptionHandler : IService, IDisposable
{
    void ConfigureEventFilter(EventFilterSettings filterSettings);
    System.Threading.Tasks.Task HandleSubscribeEvents(SubscribeEventsCommand command);
    System.Threading.Tasks.Task HandleUnsubscribeEvents(UnsubscribeEventsCommand command);
}
