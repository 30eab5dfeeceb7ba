/*
 * Gives one video channel a filtered view of Orion device events. CreateAsync gets a listener from
 * OrionEventListener and wraps it. The wrapper then forwards only events from devices selected in
 * the channel settings. Dispose detaches the handler and releases the listener.
 */
using System;
using System.Threading.Tasks;
using OrionPlugin.Settings;

namespace OrionPlugin.Service
{
    class OrionChannelEventSource : IDisposable
    {
        readonly OrionEventListener _eventListener;
        readonly OrionChannelSettings _channelSettings;

        /// <summary>
        /// Private, so instances come only through CreateAsync once the listener is ready.
        /// </summary>
        OrionChannelEventSource(OrionEventListener eventListener, OrionChannelSettings channelSettings)
        {
            _eventListener = eventListener;
            _channelSettings = channelSettings;
            // Subscribing here means filtered events start to flow as soon as the object exists.
            _eventListener.EventReceived += OnEventReceived;
        }

        public event Action<OrionDeviceEvent> EventReceived;

        public static async Task<OrionChannelEventSource> CreateAsync(OrionGeneralSettings generalSettings, OrionChannelSettings channelSettings, OrionServiceFacade serviceFacade)
        {
            var eventListener = await OrionEventListener.CreateAsync(generalSettings, serviceFacade);
            return new OrionChannelEventSource(eventListener, channelSettings);
        }

        public void Dispose()
        {
            // Unsubscribes before the release so this instance stops getting callbacks from the
            // listener.
            _eventListener.EventReceived -= OnEventReceived;
            OrionEventListener.Release();
        }

        void OnEventReceived(OrionDeviceEvent deviceEvent)
        {
            if (!IsSelectedDevice(deviceEvent))
            {
                return;
            }

            EventReceived?.Invoke(deviceEvent);
        }

        bool IsSelectedDevice(OrionDeviceEvent deviceEvent)
        {
            // A device matches if its id is in any of the three selected lists; empty lists filter
            // out every event.
            return _channelSettings.SelectedReaderIds.Contains(deviceEvent.DeviceId) ||
                   _channelSettings.SelectedLoopIds.Contains(deviceEvent.DeviceId) ||
                   _channelSettings.SelectedRelayIds.Contains(deviceEvent.DeviceId);
        }
    }
}
