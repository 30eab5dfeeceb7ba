/*
 * Runs a background loop that subscribes to ONVIF events, pulls batches of messages, turns each
 * into an EventNotification and raises EventReceived. Create starts the loop at once, so handlers
 * attached after Create can miss early events. Dispose only sets a volatile flag. The loop sees it
 * at its next check, leaves and unsubscribes. Any failure is logged, followed by a five second
 * wait and a new subscription.
 */
using System;
using System.Threading.Tasks;
using ParsecPlugin.Onvif.EventsCoreService;
using ConnectionSettings = ParsecPlugin.Onvif.OnvifServerSettings;
using EventsApi = ParsecPlugin.Onvif.EventsCoreService.EventsSubscriber;

namespace ParsecPlugin
{
    sealed class EventSubscription : IDisposable
    {
        private readonly EventsApi _eventsApi;

        // altered when Dispose is called
        // Disposing a subscription manager terminates the subscription
        private volatile bool _disposed;

        /// <summary>
        /// Raised on the loop's thread. A handler exception falls into the loop's catch, which
        /// unsubscribes the current pull point and resubscribes after the delay.
        /// </summary>
        public event Action<EventNotification> EventReceived;

        private EventSubscription(ConnectionSettings d)
        {
            _eventsApi = new EventsApi(d);
        }

        /// <summary>
        /// Creates a new subscription
        /// </summary>
        /// <param name="d">Settings for subscribe request</param>
        /// <returns>Instance of <see cref="EventSubscription" /> class.</returns>
        public static EventSubscription Create(ConnectionSettings d)
        {
            var subscription = new EventSubscription(d);
            subscription.Start();
            return subscription;
        }

        public void Dispose()
        {
            // Dispose should be idempotent so we return if it's already disposed
            if (_disposed)
                return;

            // Dispose does not wait for the loop. A pull already in progress completes, and its
            // messages are still raised afterwards.
            _disposed = true;
        }

        private void Start()
        {
            // The Task finishes at the loop's first await, not when the loop ends, and nothing
            // keeps it.
            Task.Run(new Action(ReceiveEventsLoop));
        }

        private async void ReceiveEventsLoop()
        {
            // The outer loop creates a fresh pull point each time the previous one failed.
            while (!_disposed)
            {
                try
                {
                    var pullPoint = await _eventsApi.CreateSubscription();

                    try
                    {
                        while (!_disposed)
                        {
                            // An empty batch just logs zero and pulls again.
                            var messages = await pullPoint.PullMessagesAsync();
                            ParsecLogger.LogInfo(string.Format("Got {0} mesages", messages.Length));
                            foreach (var message in messages)
                            {
                                ParsecLogger.LogInfo(string.Format("Got {0} mesages", message.Topic));
                                ParsecLogger.LogInfo(string.Format("Message: \n {0}",
                                    message.Message.OuterXml));
                                var notification = EventNotification.CreateFromOnvifMessage(message);
                                OnEventReceived(notification);
                            }
                        }
                    }
                    finally
                    {
                        // Unsubscribe runs both after disposal ends the inner loop and after a
                        // failure.
                        await pullPoint.UnsubscribeAsync();
                    }
                }
                catch (Exception exception)
                {
                    ParsecLogger.LogException(exception, "An error occurred while receiving events");
                    // The delay stops a failing service from being retried in a tight loop.
                    // Disposal is checked again only after the wait.
                    await Task.Delay(5000);
                }
            }
        }

        private void OnEventReceived(EventNotification d)
        {
            EventReceived?.Invoke(d);
        }
    }
}
