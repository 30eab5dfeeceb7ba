/*
 * Sets this machine's clock from the storage's clock. SynchronizeTime takes ten readings through
 * GetCorrectedStorageDateTime and averages them. It passes the average to ServerTimeSetter only
 * when it differs from local UTC time by more than two seconds.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ConfigProviding;

public partial class TimeSynchronizer
{
    private readonly ServerTimeSetter _serverTimeSetter;
    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;

    public TimeSynchronizer(ServerTimeSetter serverTimeSetter)
    {
        _serverTimeSetter = serverTimeSetter;
        _systemTimeSetter = serverTimeSetter;
    }

    /// <summary>
    /// If any of the ten readings throws ConfigStorageException, the pass logs it and returns
    /// without touching the clock; other exceptions reach the caller.
    /// </summary>
    public void SynchronizeTime(
        IServerConfigClient configConnection
    )
    {
        int count = 10;
        var storageDateTimes = new List<DateTime>();
        try
        {
            for (var i = 0; i < count; i++)
            {
                storageDateTimes.Add(GetCorrectedStorageDateTime(configConnection));
            }
        }
        catch (ConfigStorageException ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Не удалось синхронизировать время");
            return;
        }
        var avarageTicks = 0d;
        for (var i = 0; i < count; i++)
        {
            // Each tick value is divided by count before it is added, so the running total never
            // grows beyond the size of one DateTime; the result is then truncated to whole ticks.
            avarageTicks += (double)storageDateTimes[i].Ticks / count;
        }
        var avarageDateTime = new DateTime((long)avarageTicks, DateTimeKind.Utc);
        var diff = avarageDateTime.Subtract(System.DateTime.UtcNow);
        // Example: an average 3 s behind local time gives a diff of -3 s, whose absolute value
        // exceeds 2, so the clock is set; a 1.5 s drift only logs that the clocks are in sync.
        if (System.Math.Abs(diff.TotalSeconds) > 2)
        {
            _serverTimeSetter.SetSystemTime(avarageDateTime);
            _logger.LogInfo("Обнаружено несоответствие времени серверов. Синхронизируем. " +
                            $"Year: {avarageDateTime.Year}, Month: {avarageDateTime.Month}, Day: {avarageDateTime.Day}, Hours: {avarageDateTime.Hour}, Minutes: {avarageDateTime.Minute}, Seconds:{avarageDateTime.Second}");
        }
        else
        {
            _logger.LogInfo("Время сервера и ЕХК синхронизировано.");
        }
    }

    /// <summary>
    /// The storage timestamp is moved forward by the whole local time the request took. Example: a
    /// reading of 12:00:00.000 that took 40 ms becomes 12:00:00.040.
    /// </summary>
    private DateTime GetCorrectedStorageDateTime(IServerConfigClient configConnection)
    {
        var localBegin = DateTime.UtcNow;
        var storageData = configConnection.ReceiveDateTimeLabel();
        var localEnd = DateTime.UtcNow;

        var storageDateTime = storageData.DateTimeUtc;
        var localDiff = localEnd.Subtract(localBegin);
        return storageDateTime.Add(localDiff);
    }
}
