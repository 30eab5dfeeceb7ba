using OrionPlugin.Settings;
using System;
using System.Threading.Tasks;

internal class SettingsCache
{
	private readonly OrionEventPoller eventPoller;
	private static int refCounter = 0;
	private static OrionGeneralSettings cachedSettings;
	private static SettingsCache staticInstance;

	private static readonly System.Threading.SemaphoreSlim _locker = new System.Threading.SemaphoreSlim(1, 1);

	public static void Release()
	{
		// Only the caller that brings the count to zero shuts the shared poller down; this runs
		// under _locker.
		_locker.Wait();
		try
		{
			if (System.Threading.Interlocked.Decrement(ref refCounter) != 0) return;
			staticInstance.Destruct();
		}
		finally
		{
			_locker.Release();
		}
	}

	public static async Task<SettingsCache> GetOrCreateAsync(OrionGeneralSettings settings, OrionClientWrapper client)
	{
		await _locker.WaitAsync();
		try
		{
			// The count goes up on every call, so each caller must call Release exactly once; a
			// count of 1 means no instance is live and a poller must be started.
			bool doesFirstNeedToInit = System.Threading.Interlocked.Increment(ref refCounter) == 1; // first time Threading Interlocked ensures visibility and atomicity
			bool isSettingsChanged = !settings.Equals(cachedSettings);

			if (doesFirstNeedToInit || isSettingsChanged)
			{
				cachedSettings = settings; // we update cached settings

                // When settings change, the previous live instance is destructed before it is
                // replaced, so its poller is disposed here.
                if (!doesFirstNeedToInit) staticInstance?.Destruct();
                staticInstance = new SettingsCache(OrionEventPoller.CreateAndStart(client));
			}
			return staticInstance;
		}
		finally
		{
			_locker.Release();
		}
	}

	private SettingsCache(OrionEventPoller poller)
	{
		eventPoller = poller;
		eventPoller.EventReceived += Poller_EventReceived;
	}

	public event Action<AccessEventRecord> Changed;

	private void Destruct()
	{
		eventPoller.EventReceived -= Poller_EventReceived;
		eventPoller.Dispose();
	}

	private void Poller_EventReceived(AccessEventRecord obj)
	{
		// Copies the handler list before invoking, so a subscriber leaving mid-event is tolerated.
		Changed?.Invoke(obj);
	}
}
