/*
 * Computes two archive queue limits, an item count and a size in megabytes, and returns them as
 * settings. Each getter logs the configured value and uses it when it is nonzero. Otherwise it
 * derives a default from the RAM figure reported by the process info API, and falls back to a
 * fixed minimum if that query throws. CreateArchiveQueue logs both results before wrapping them.
 */
using System;
using Gardalor.Archiving;

internal class ArchiveQueueFactory
{
    public static ArchiveStatus CreateArchiveQueue(ArchiveConfig archiveConfig)
    {
        int archQS = GetArchiveQueueSize(archiveConfig);
        int archQSinMb = GetArchiveQueueSizeInMb(archiveConfig);

        AppServices.Logger.LogInfo(string.Format("Установленый размер архивной очереди в Мб для работы архива: {0}", archQSinMb));

        AppServices.Logger.LogInfo(string.Format("Установленый размер архивной очереди для работы архива: {0}", archQS));

        return new ArchiveQueueSettings(archQS, archQSinMb);
    }

    private static int GetArchiveQueueSizeInMb(ArchiveConfig archiveConfig)
    {
        AppServices.Logger.LogInfo(string.Format("Размер архивной очереди в Мб указанный в настроечном файле: {0}", archiveConfig.ArchiveQueueSizeInMb));

        int archiveQueueSize;

        if (archiveConfig.ArchiveQueueSizeInMb == 0)
        {
            try
            {
                // The default is one sixteenth of the reported RAM, in megabytes; for example, 16
                // GiB gives 1024 MB.
                archiveQueueSize = (int)(ArchiveUtils.GetApi().GetModules().GetGeneralSettings().GetProcessInfo().GetRamSize() / 16 / 1024 / 1024);
            }
            catch (Exception)
            {
                archiveQueueSize = 300;
            }
        }
        else
        {
            archiveQueueSize = archiveConfig.ArchiveQueueSizeInMb;
        }

        // Derived and configured values alike are clamped to the range 300 to 10240 MB.
        archiveQueueSize = Math.Min(archiveQueueSize, 10 * 1024);
        archiveQueueSize = Math.Max(archiveQueueSize, 300);

        return archiveQueueSize;
    }

    private static int GetArchiveQueueSize(ArchiveConfig archiveConfig)
    {
        AppServices.Logger.LogInfo(string.Format("Размер архивной очереди указанный в настроечном файле: {0}", archiveConfig.ArchiveQueueSize));

        int archiveQueueSize;

        if (archiveConfig.ArchiveQueueSize == 0)
        {
            // On a 32-bit OS the RAM query is skipped and the minimum of 3000 is used.
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    long memSize = ArchiveUtils.GetApi().GetModules().GetGeneralSettings().GetProcessInfo().GetRamSize();

                    if (memSize > 4294967296)
                    {
                        long freeMemMinSize = 4294967296;
                        long freeMemMinVal = 6000;
                        long freeMemHi = 128849018880;
                        long freeMemHiVal = 300000;

                        // The count rises linearly from 6000 at 4 GiB to 300000 at 120 GiB and is
                        // clamped to 3000..1000000; 8 GiB gives 6000 + 294000*4/116, which
                        // truncates to 16137.
                        archiveQueueSize = (int)Math.Max(Math.Min(LinearFormula(freeMemMinSize, freeMemMinVal, freeMemHi, freeMemHiVal, memSize), 1000000), 3000);
                    }
                    else
                    {
                        archiveQueueSize = 3000;
                    }
                }
                catch (Exception ex)
                {
                    archiveQueueSize = 3000;

                    ArchiveLog.LogException(ex, "Ошибка при запросе размера доступной RAM.");
                }
            }
            else
            {
                // Ограничение на RAM для 32-х разрядных архивов.
                archiveQueueSize = 3000;
            }
        }
        else
        {
            // A configured count is raised to at least 3000 but has no upper cap.
            archiveQueueSize = Math.Max(3000, archiveConfig.ArchiveQueueSize);
        }

        return archiveQueueSize;
    }

    private static long LinearFormula(long x1, long y1, long x2, long y2, long x)
    {
        long dX = x2 - x1;
        long dY = y2 - y1;

        long xX = x - x1;

        // Multiplying by 1.0 moves the interpolation into double arithmetic, so the division is
        // not truncated in integer steps; the cast then truncates toward zero.
        return (long)(y1 + xX * 1.0 * dY / dX);
    }
}
