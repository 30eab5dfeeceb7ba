/*
 * Turns global archive counters and the queue length into per-interval figures for the statistics
 * system. Each call subtracts the values kept from the previous call, then stores the new ones.
 * The fields start at zero, so the first call reports totals since the counters began.
 */
using System;

using Gardalor.Util;
using Gardalor.NewArchive;
using Gardalor.Common;

/// <summary>
/// Поставщик статистики работы архивного сервиса
/// </summary>
public class ArchiveStatisticsCollector : StatisticsProviderBase
{

    private readonly ArchiveManager2 archiveManager;

    private int lastWrittenCount = 0;
    private int lastReadCount = 0;
    private int lastRequestCount = 0;
    private int lastQueueLength = 0;
    private int lastDebugCounter = 0;

    /// <param name="archiveManager">Обертка архивного сервиса</param>
    public ArchiveStatisticsCollector(ArchiveManager2 archiveManager)
    {
        this.archiveManager = archiveManager;
    }

    /// <summary>
    /// Получает статистику работы архивного сервиса
    /// </summary>
    /// <returns>Статистика работы архивного сервиса</returns>
    public StatisticsRecord CollectStatistics()
    {
        StatisticsRecord result = new StatisticsRecord();
        try
        {
            int writtenCount = ArchiveCounters.FramesWritten;
            int readCount = ArchiveCounters.FramesRead;
            int requestCount = ArchiveCounters.GetRequestCount();
            // A null manager or null queue statistics counts as a queue length of 0.
            ArchiveIoStats ioStats = archiveManager?.GetQueueStatistics();
            int writtenDelta = writtenCount - lastWrittenCount;
            int queueValue = (ioStats == null) ? 0 : ioStats.GetCount();
            int queueLength = queueValue;
            // Work processed is the drop in queue length plus frames written. For example, a queue
            // going from 10 to 4 with 6 frames written gives 10 - 4 + 6 = 12.
            int processedDelta = lastQueueLength - queueLength + writtenDelta;
            int debugCounter = ArchiveManager2.DebugCounter;
            int readDelta = readCount - lastReadCount;
            int requestDelta = requestCount - lastRequestCount;
            int debugDelta = debugCounter - lastDebugCounter;

            result.SetValues( requestDelta, writtenDelta, readDelta, processedDelta, debugDelta ); 

            // Baselines are updated only after SetValues succeeds. After an exception, the next
            // call's deltas cover both intervals.
            lastWrittenCount = writtenCount;
            lastReadCount = readCount;
            lastRequestCount = requestCount;
            lastQueueLength = queueLength;
            lastDebugCounter = debugCounter;
        }
        catch (Exception ex )
        {
            LoggerFactory.LogException(ex, "Ошибка при расчете статистики работы работы архива");
        }

        return result;
    }
}
