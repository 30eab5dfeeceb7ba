/*
 * Narrows the events from a set of shared Parsec receivers down to the devices configured for one
 * channel. The constructor flattens the device ids of all domains into one set and subscribes to
 * every receiver. OnMessageReceived forwards only messages whose source id is in that set. Dispose
 * unsubscribes and then raises Disposed with the receivers list, so that its creator can release
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using ParsecPlugin.Settings.GeneralSettings;

namespace ParsecPlugin
{
    /// <summary>
    /// Represents a sentinel object.
    /// Will handle disposal of the event messages receivers, when all event generation tasks has been stopped.
    /// </summary>
    internal class ParsecEventMessagesReceiversContext : IDisposable
    {
        #region Instance Fields

        private readonly HashSet<Guid> _deviceIds;
        private readonly IList<ParsecEventMessagesReceiver> _receivers;

        #endregion

        #region Constructors

        public ParsecEventMessagesReceiversContext(ParsecChannelSpecificSettings parsecChannelSpecificSettings,
            IList<ParsecEventMessagesReceiver> receivers)
        {
            // The set is not keyed by domain, so a message from any subscribed receiver passes if
            // its source id appears under any domain of this channel.
            var allDeviceIds = parsecChannelSpecificSettings.DomainNameDeviceIdsDictionary.SelectMany(dt => dt.Value);
            _deviceIds = new HashSet<Guid>(allDeviceIds);
            _receivers = receivers;
            foreach (var eventMessagesReceiver in _receivers)
            {
                eventMessagesReceiver
                    .EventReceived += OnMessageReceived;
            }
        }

        #endregion

        #region Instance Properties

        public event Action<EventMessage> MessageReceived;
        public event ReceiversContextDisposedHandler Disposed;

        public void Dispose()
        {
            foreach (var receiver in _receivers)
            {
                receiver.EventReceived -= OnMessageReceived;
            }

            // The receivers list is handed to the Disposed handler so that it can release exactly
            // the receivers this context was given.
            Disposed?.Invoke(this, _receivers);
        }

        #endregion

        #region Instance Methods

        private void OnMessageReceived(EventMessage eventMessage)
        {
            if (_deviceIds.Contains(eventMessage.EventSourceId))
            {
                MessageReceived?.Invoke(eventMessage);
            }
        }

        #endregion
    }
}
