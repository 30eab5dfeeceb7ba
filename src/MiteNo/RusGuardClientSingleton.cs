/*
 * Keeps one events monitor and its client per process, replacing both when the settings change;
 * every access goes through one lock, so concurrent callers never build two monitors at once.
 */
using Gardalor;
using CalraTec;

namespace MiteNo {
    static class RusGuardClientSingleton {
        private static readonly object ClientLocker = new object();

        private static RusGuardGeneralSettings _settings;
        private static RusGuardEventsMonitor _eventsMonitor;
        private static RusGuardClient _client;

        public static RusGuardEventsMonitor GetEventsMonitor(RusGuardGeneralSettings setup, IMcLogger logger) {
            lock (ClientLocker) {
                // A first call or settings that differ by their Equals store the new settings and
                // rebuild.
                if (_settings == null || !_settings.Equals(setup)) {
                    _settings = setup;
                    return CreateEventsMonitor(setup, logger);
                }
                if (_eventsMonitor != null) {
                    return _eventsMonitor;
                }
                return CreateEventsMonitor(setup, logger);
            }
        }

        private static RusGuardEventsMonitor CreateEventsMonitor(RusGuardGeneralSettings setup, IMcLogger logger) {
            // The old monitor is disposed before its client, so its session is disconnected while
            // the client is still open.
            if (_eventsMonitor != null) {
                _eventsMonitor.Dispose();
            }
            if (_client != null) {
                _client.Dispose();
            }
            _client = RusGuardClient.CreateClient(setup);
            _eventsMonitor = new RusGuardEventsMonitor(_client, logger);
            return _eventsMonitor;
        }
    }
}
