/*
 * Shares one event listener among callers through a static, reference-counted hub. AcquireAsync
 * raises the count and builds a new hub and listener on the first acquire or when the settings
 * differ from the last ones, linking the previous hub so it stays alive. Release lowers the count
 * and, at zero, detaches the current hub, disposing its listener and each hub it replaced.
 * Subscribers use EventReceived, which relays listener events, and each AcquireAsync should be
 * matched by one Release.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using OrionPlugin.Settings;

namespace OrionPlugin
{
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ParameterHidesMember")]
    class OrionEventHub
    {
        /// <summary>
        /// Serializes acquire and release so that the count, settings and instance change together;
        /// Release blocks on Wait while AcquireAsync awaits.
        /// </summary>
        private static readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Counts outstanding acquires across all hubs, not per hub.
        /// </summary>
        private static int _referenceCount;
        private static OrionGeneralSettings _currentSettings;
        private static OrionEventHub _instance;

        private readonly OrionEventListener _listener;
        /// <summary>
        /// Set only when a settings change replaces a live hub, so detaching this hub also detaches
        /// the older one.
        /// </summary>
        private OrionEventHub _replaced;


        private OrionEventHub(OrionEventListener listener)
        {

            _listener = listener;
            _listener.EventReceived += OnListenerEventReceived;
        }

        public event Action<OrionEvent> EventReceived;

        public static void Release()
        {
            _syncLock.Wait();
            try
            {
                // Example: two acquires and two releases move the count 1, 2, 1, 0, and only the
                // last release reaches Detach.
                if (Interlocked.Decrement(ref _referenceCount) == 0)
                {
                    _instance.Detach();
                }
            }
            finally
            {
                _syncLock.Release();
            }
        }

        public static async Task<OrionEventHub> AcquireAsync(OrionGeneralSettings settings, OrionListenerOptions options)
        {
            await _syncLock.WaitAsync();
            try
            {
                var isFirstReference = Interlocked.Increment(ref _referenceCount) == 1;
                var settingsChanged = !settings.Equals(_currentSettings);
                // On changed settings a new listener replaces the old one, and earlier holders keep
                // the old hub until the last release disposes it too.
                if (isFirstReference || settingsChanged)
                {
                    _currentSettings = settings;
                    var listener = OrionEventListener.Create(options);
                    var previous = _instance;
                    _instance = new OrionEventHub(listener);
                    // On a first reference the earlier hub was already detached when the count hit
                    // zero, so it is not linked.
                    if (!isFirstReference)
                    {
                        _instance._replaced = previous;
                    }
                }

                return _instance;
            }
            finally
            {
                _syncLock.Release();
            }
        }

        private void Detach()
        {
            _listener.EventReceived -= OnListenerEventReceived;
            _listener.Dispose();
            // Recurses through the whole chain of replaced hubs, and clearing the link keeps a
            // repeated Detach from walking it again.
            _replaced?.Detach();
            _replaced = null;
        }

        private void OnListenerEventReceived(OrionEvent orionEvent)
        {
            // Handlers run on the thread that raised the listener event, and nothing happens when
            // no one has subscribed.
            EventReceived?.Invoke(orionEvent);
        }

    }
}
