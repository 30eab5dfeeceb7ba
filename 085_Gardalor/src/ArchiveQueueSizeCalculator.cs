/*
 * Works out two archive queue sizes from the configuration, logs them and returns them together
 * from CreateQueueSettings. A config value of 0 means automatic sizing based on total physical
 * RAM. The frame queue size, in MB, is always clamped to 300..10240. The item queue size is never
 * below 3000.
 */
using Gardalor.Archiving;

class ArchiveQueueSizeCalculator
{
	public static ArchiveIoStats CreateQueueSettings(ArchiveConfig ac)
	{
		int queueSize = GetQueueSize(ac);
		int frameQueueSize = GetFrameQueueSize(ac);
		ArchiveLogs.InfoLogger.LogInfo($"Установленый размер архивной очереди в Мб для работы архива: {frameQueueSize}");
		ArchiveLogs.InfoLogger.LogInfo($"Установленый размер архивной очереди для работы архива: {queueSize}");

		return new ArchiveQueueSettingsData(queueSize, frameQueueSize);
	}

	private static int GetFrameQueueSize(ArchiveConfig ac)
	{
		ArchiveLogs.InfoLogger.LogInfo($"Размер архивной очереди в Мб указанный в настроечном файле: {ac.ArchiveQueueSizeInMb}");

		int frameQueueSize;
		// Automatic sizing uses one sixteenth of physical RAM, converted from bytes to MB. For
		// example, 16 GiB of RAM gives 1024 MB. If the memory query throws, the minimum of 300 is
		// used.
		if (ac.ArchiveQueueSizeInMb == 0)
		{
			try
			{
				frameQueueSize = (int)((long)PluginFactory.CreateDaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider().GetMemoryStatus().TotalPhiysicalMemory / 16 / 1024 / 1024);
			}
			catch (System.Exception)
			{
				frameQueueSize = 300;
			}
		}
		else
		{
			frameQueueSize = ac.ArchiveQueueSizeInMb;
		}

		// The clamp also applies to explicit config values, so 50 becomes 300 and 20000 becomes
		// 10240.
		frameQueueSize = System.Math.Min(frameQueueSize, 10240);
		frameQueueSize = System.Math.Max(frameQueueSize, 300);

		return frameQueueSize;
	}

	private static int GetQueueSize(ArchiveConfig ac)
	{
		ArchiveLogs.InfoLogger.LogInfo($"Размер архивной очереди указанный в настроечном файле: {ac.ArchiveQueueSize}");

		int queueSize;

		if (ac.ArchiveQueueSize == 0)
		{
			// Automatic sizing happens only on a 64-bit OS. Otherwise, and when RAM is 4 GiB or
			// less or the query fails, the size is 3000.
			if (System.Environment.Is64BitOperatingSystem)
			{
				try
				{
					long systemRam = (long)PluginFactory.CreateDaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider().GetMemoryStatus().TotalPhiysicalMemory;
					if (systemRam > 4L * 1024 * 1024 * 1024)
					{
						long minRam = 4L * 1024 * 1024 * 1024;
						long minQueueSize = 6000;
						long maxRam = 120L * 1024 * 1024 * 1024;
						long maxQueueSize = 300000;
						// Interpolates linearly from 6000 at 4 GiB up to 300000 at 120 GiB, then
						// clamps to 3000..1000000. For example, 16 GiB gives 6000 + 12/116 ×
						// 294000, which is about 36413. Above 120 GiB the line keeps rising until
						// the 1000000 cap.
						queueSize = (int)System.Math.Max(System.Math.Min(GetIncreasingQueueSize(minRam, minQueueSize, maxRam, maxQueueSize, systemRam), 1000000), 3000);
					}
					else
					{
						queueSize = 3000;
					}
				}
				catch (System.Exception e)
				{
					queueSize = 3000;
					LoggerFactory.LogException(e, $"Ошибка при запросе размера доступной RAM.");
				}
			}
			else
			{
				queueSize = 3000;
			}
		}
		else
		{
			// An explicit value is raised to at least 3000 but has no upper limit.
			queueSize = System.Math.Max(3000, ac.ArchiveQueueSize);
		}

		return queueSize;
	}

	private static long GetIncreasingQueueSize(long ramMinValue, long minQueueSize, long ramMaxValue, long maxQueueSize, long ram)
	{
		long ramRange = ramMaxValue - ramMinValue;
		long queueSizeRange = maxQueueSize - minQueueSize;
		long deltaRam = ram - ramMinValue;

		// The `* 1.0` makes the arithmetic double, and the cast then truncates toward zero.
		return (long)(minQueueSize + ((deltaRam * 1.0 * queueSizeRange) / (ramRange)));
	}
}
