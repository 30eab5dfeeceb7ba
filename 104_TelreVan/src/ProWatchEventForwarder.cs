/*
 * Shares one HubEventClient among any number of forwarder instances through static,
 * reference-counted state, and re-raises that client's alarms and events on each instance.
 * CreateAsync counts the new reference. For the first reference, or when the settings differ from
 * the active ones, it disposes the old client, creates and connects a new one, and raises a static
 * event so that every live forwarder moves its handlers to the new client. Dispose unsubscribes
 * the instance and disposes the shared client when the count drops to zero.
 */
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;

internal class ProWatchEventForwarder : IDisposable
{
    /// <summary>
    /// Number of live forwarders; CreateAsync increments it, and Dispose or a failed connect
    /// decrements it.
    /// </summary>
    private static int _referencesCount;
    private static HubEventClient _activeHoneywellProWatchEventReceiver;
    private static ProWatchGeneralSettings _activeSettings;

    private HubEventClient _resourceReference;

    private ProWatchEventForwarder(HubEventClient activeResource)
    {
        HoneywellProWatchEventReceiver_UsedCallback(activeResource);
        OnActiveEventReceiverUsed += HoneywellProWatchEventReceiver_UsedCallback;
    }

    /// <summary>
    /// Every live instance has a handler here, so raising it with a new client rebinds all of them.
    /// </summary>
    private static event Action<HubEventClient> OnActiveEventReceiverUsed;

    public event Action<PwEvent> EventReceived;

    public event Action<PwEvent> AlarmReceived;

    public static async Task<ProWatchEventForwarder> CreateAsync(ProWatchGeneralSettings settings)
    {
        // The count going from 0 to 1 marks the first instance.
        var isInstanceFirst = Interlocked.Increment(ref _referencesCount) == 1;
        var areSettingsDifferent = !settings.Equals(_activeSettings);
        if (isInstanceFirst || areSettingsDifferent)
        {
            _activeSettings = settings;
            _activeHoneywellProWatchEventReceiver?.Dispose();
            var receiverToUse = new HubEventClient(settings);
            _activeHoneywellProWatchEventReceiver = receiverToUse;
            // Raised before ConnectAsync, so existing forwarders rebind to the new client even if
            // the connection then fails.
            OnActiveEventReceiverUsed?.Invoke(receiverToUse);
            try
            {
                await receiverToUse.ConnectAsync().ConfigureAwait(false);
            }
            catch
            {
                // Undoes this call's increment so a failed creation holds no reference.
                Interlocked.Decrement(ref _referencesCount);
                throw;
            }
        }

        var proWatchResourceDisposer = new ProWatchEventForwarder(_activeHoneywellProWatchEventReceiver);
        return proWatchResourceDisposer;
    }

    public void Dispose()
    {
        OnActiveEventReceiverUsed -= HoneywellProWatchEventReceiver_UsedCallback;

        _resourceReference.AlarmReceived -= HandleAlarmReceived;
        _resourceReference.EventReceived -= HandleEventReceived;

        // The last Dispose, taking the count from 1 to 0, tears down the shared client.
        var referencesLeft = Interlocked.Decrement(ref _referencesCount);
        if (referencesLeft == 0)
        {
            _activeHoneywellProWatchEventReceiver.Dispose();
        }
    }

    private void HoneywellProWatchEventReceiver_UsedCallback(HubEventClient receiver)
    {
        // Null on the first call from the constructor, when there is nothing to detach yet.
        if (_resourceReference != null)
        {
            _resourceReference.AlarmReceived -= HandleAlarmReceived;
            _resourceReference.EventReceived -= HandleEventReceived;
        }

        _resourceReference = receiver;
        _resourceReference.AlarmReceived += HandleAlarmReceived;
        _resourceReference.EventReceived += HandleEventReceived;
    }

    private void HandleEventReceived(PwEvent eventObject)
    {
        EventReceived?.Invoke(eventObject);
    }

    private void HandleAlarmReceived(PwEvent alarmObject)
    {
        AlarmReceived?.Invoke(alarmObject);
    }
}
