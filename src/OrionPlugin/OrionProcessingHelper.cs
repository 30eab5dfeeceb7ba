/*
 * Filters Orion events down to the devices chosen for a channel. Build awaits an OrionLogic and
 * then constructs the helper, whose constructor subscribes to OrionLogic's event. Each incoming
 * event is forwarded through OrionEventReceived only when its DeviceId appears in one of the
 * selected id lists. Dispose unsubscribes and calls OrionLogic.Release.
 */
using OrionPlugin.Settings;
using System;
using System.Threading.Tasks;

namespace OrionPlugin
{
    internal class OrionProcessingHelper : IDisposable
    {
        private readonly OrionLogic _orionLogic;
        private readonly OrionChannelSettings _orionChannelSettings;

        /// <summary>
        /// Private, so instances come only from Build once OrionLogic is ready.
        /// </summary>
        private OrionProcessingHelper(OrionLogic orionLogic, OrionChannelSettings orionChannelSettings)
        {
            _orionLogic = orionLogic;
            _orionChannelSettings = orionChannelSettings;
            _orionLogic.OrionEventReceived += OnRawEventReceived;
        }

        public event Action<OrionOriginalEvent> OrionEventReceived;

        #region Static Builder

        public static async Task<OrionProcessingHelper> Build(OrionGeneralSettings orionGeneralSettings, OrionChannelSettings orionChannelSettings, ICancelable cancelable)
        {
            var orionLogic = await OrionLogic.Build(orionGeneralSettings, cancelable);
            return new OrionProcessingHelper(orionLogic, orionChannelSettings);
        }

        #endregion
        
        private void OnRawEventReceived(OrionOriginalEvent orionOriginalEvent)
        {
            if (IsEventMustBeProcessed(orionOriginalEvent))
            {
                OrionEventReceived?.Invoke(orionOriginalEvent);
            }
        }

        private bool IsEventMustBeProcessed(OrionOriginalEvent orionOriginalEvent)
        {
            // One DeviceId is checked against reader, loop and relay lists alike, so a match in
            // any one of them passes. All lists empty means nothing is forwarded, and null lists
            // would throw here.
            var isEventForTracking = _orionChannelSettings.SelectedReaderIds.Contains(orionOriginalEvent.DeviceId) ||
                                     _orionChannelSettings.SelectedLoopIds.Contains(orionOriginalEvent.DeviceId) ||
                                     _orionChannelSettings.SelectedRelayIds.Contains(orionOriginalEvent.DeviceId);
            return isEventForTracking;
        }

        public void Dispose()
        {
            _orionLogic.OrionEventReceived -= OnRawEventReceived;
            OrionLogic.Release();
        }
    }
}
