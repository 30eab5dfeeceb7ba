/*
 * Sets the local clock from the storage's clock. SynchronizeTime takes ten samples through
 * ReceiveStorageTime and averages their ticks. It sets the system time to that average when it
 * differs from DateTime.UtcNow by more than 2 seconds.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ConfigProviding;

public partial class TimeSynchronizer
{
    private readonly ISystemTimeSetter _systemTimeSetter;

    public TimeSynchronizer(ISystemTimeSetter systemTimeSetter)
    {
        _systemTimeSetter = systemTimeSetter;
    }

    public void SynchronizeTime(IConfigStorageReceiver receiver)
    {
        // A ConfigStorageException on any of the ten attempts logs and returns, discarding earlier
        // samples and leaving the clock unchanged.
        int attemptsCount = 10;
        List<DateTime> storageTimes = new List<DateTime>();
        for (int i = 0; i < attemptsCount; i++)
        {
            DateTime storageTime;
            try
            {
                storageTime = ReceiveStorageTime(receiver);
            }
            catch (ConfigStorageException ex)
            {
                LoggerHub.LogExceptionWithMessage(ex, "Не удалось синхронизировать время");
                return;
            }
            storageTimes.Add(storageTime);
        }

        double averageTicks = 0d;
        for (int i = 0; i < attemptsCount; i++)
        {
            // Each tick count is divided by 10 before adding, so the running sum stays near the
            // size of one DateTime value rather than ten times it.
            averageTicks += storageTimes[i].Ticks / (double)attemptsCount;
        }

        DateTime averageTime = new DateTime((long)averageTicks);
        TimeSpan difference = averageTime.Subtract(DateTime.UtcNow);
        // For example, an average 3 s behind or ahead is applied, while a 1.5 s gap only logs that
        // the times are synchronized.
        if (Math.Abs(difference.TotalSeconds) > 2d)
        {
            _systemTimeSetter.SetSystemTime(averageTime);
            _logger.LogInfo("Обнаружено несоответствие времени серверов. Синхронизируем. " +
                            string.Format("Year: {0}, Month: {1}, Day: {2}, Hours: {3}, Minutes: {4}, Seconds:{5}",
                                averageTime.Year, averageTime.Month, averageTime.Day,
                                averageTime.Hour, averageTime.Minute, averageTime.Second));
            return;
        }

        _logger.LogInfo("Время сервера и ЕХК синхронизировано.");
    }

    private DateTime ReceiveStorageTime(IConfigStorageReceiver receiver)
    {
        DateTime requestStart = DateTime.UtcNow;
        // Each sample is the storage's UTC label shifted forward by the whole measured request
        // duration.
        DateTime storageTime = receiver.ReceiveDateTimeLabel().DateTimeUtc;
        DateTime requestEnd = DateTime.UtcNow;
        TimeSpan requestDuration = requestEnd.Subtract(requestStart);
        return storageTime.Add(requestDuration);
    }
}
