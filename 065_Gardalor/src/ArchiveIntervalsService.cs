/*
 * Loads archive time intervals for a set of channels from whichever archive sources serve them.
 * The public method reads the current auth info on the caller's thread, then runs LoadIntervals on
 * a long-running task. LoadIntervals groups channels by RemoteArchiveInfo and queries each group
 * through LoadArchiveIntervals and RequestIntervals. It runs one group inline and several groups
 * on parallel tasks, collects results into one list under a shared lock, and returns them sorted.
 * Failures are logged and give empty or partial results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Archiving;
using Gardalor.ClientServer.ClientLib;
using Gardalor.ClientServer.ClientLib.Storages;
using Gardalor.ClientServer.Config;
using Gardalor.NewArchive;

public class ArchiveIntervalsService : IService, IArchiveClient
{
    #region Поля и конструкторы

    private readonly IServerConnectionService _connectionService;

    public ArchiveIntervalsService(IServerConnectionService connectionService)
    {
        _connectionService = connectionService;
    }

    #endregion

    #region Открытые методы

    public Task<List<ArchiveDateTimeInterval>> GetArchiveIntervalsAsync(
        List<Guid> channelIds, DateTime start, DateTime end)
    {
        // Without current auth info, the method returns an already completed task holding an empty
        // list and sends no request.
        var authInfo = AuthInfo.GetCurrent();
        if (authInfo == null)
            return Task.FromResult(new List<ArchiveDateTimeInterval>());

        return Task<List<ArchiveDateTimeInterval>>.Factory.StartNew(
            () =>
                LoadIntervals(channelIds, start, end, authInfo),
            TaskCreationOptions.LongRunning);
    }

    #endregion

    #region Закрытые методы

    private List<ArchiveDateTimeInterval> LoadIntervals(
        List<Guid> channelIds, DateTime start, DateTime end, AuthInfo authInfo)
    {
        try
        {
            object syncRoot = new object();
            var intervals = new List<ArchiveDateTimeInterval>();

            // Maps each archive source to the channels it serves, so one request per source covers
            // all of its channels. For example, channels A and B both served by S1, and B also by
            // S2, give {S1: [A, B], S2: [B]}.
            var fragmentsByKey = new Dictionary<RemoteArchiveInfo, List<Guid>>();
            foreach (Guid channelId in channelIds)
            {
                foreach (RemoteArchiveInfo archiveInfo in _connectionService.GetArchiveSources(channelId, authInfo))
                {
                    // Keys are matched by Equals across all entries. A match appends the channel
                    // to that source's list; otherwise a new entry is started.
                    if (fragmentsByKey.Any(pair => pair.Key.Equals(archiveInfo)))
                    {
                        fragmentsByKey.Single(pair => pair.Key.Equals(archiveInfo)).Value.Add(channelId);
                    }
                    else
                    {
                        fragmentsByKey[archiveInfo] = new List<Guid>() { channelId };
                    }
                }
            }

            // With exactly one source, the request runs on this thread and receives the whole
            // channelIds list, which can include channels that returned no source. With zero
            // sources, the else branch starts no tasks, WaitAll returns at once, and the result is
            // empty.
            if (fragmentsByKey.Count == 1)
            {
                LoadArchiveIntervals(channelIds, start, end, authInfo,
                    fragmentsByKey.Keys.First(), syncRoot, intervals);
            }
            else
            {
                var tasks = new List<Task>();
                foreach (RemoteArchiveInfo key in fragmentsByKey.Keys)
                {
                    Task task = new Task(
                        () =>
                            this.LoadArchiveIntervals(fragmentsByKey[key],
                                start, end, authInfo, key, syncRoot, intervals), TaskCreationOptions.LongRunning);
                    task.Start();
                    tasks.Add(task);
                }
                // Waits at most 60 s in total. A task still running after that adds its intervals
                // under the lock, but they are missing from the snapshot taken below.
                Task.WaitAll(tasks.ToArray(), 60000);
            }

            lock (syncRoot)
            {
                // The copy is taken under the lock so that no task can add to the list while it is
                // copied; Sort then orders the copy by ArchiveDateTimeInterval's default
                // comparison.
                List<ArchiveDateTimeInterval> result = intervals.ToList();
                //Сортируем интервалы, т.к. при многопоточном расчете интервалы в результат
                // добавились не последовательно
                result.Sort();
                return result;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(
                ex, "Ошибка при получении архивных интервалов");
            return new List<ArchiveDateTimeInterval>();
        }
    }

    private void LoadArchiveIntervals(List<Guid> channelIds, DateTime start, DateTime end,
        AuthInfo authInfo, RemoteArchiveInfo archiveInfo, object syncRoot, List<ArchiveDateTimeInterval> intervals)
    {
        try
        {
            // A source whose servers are reported as unregistered contributes an empty list
            // without any request.
            var received = _connectionService.IsUnregisteredServer(archiveInfo.Servers, authInfo)
                     ? new List<ArchiveDateTimeInterval>()
                     : RequestIntervals(channelIds, start, end, archiveInfo.Servers,
                         archiveInfo.ArchiveKind, authInfo);
            lock (syncRoot)
            {
                intervals.AddRange(received);
            }
        }
        catch (ServerConnectionException)
        {
            // Network failures are logged as a message without the exception. Any failure drops
            // only this source's intervals, and the other sources still contribute.
            ErrorLogger.ReportMessage("Сетевая ошибка при получении фрагментов.");
        }
        catch (OutOfMemoryException ex)
        {
            ErrorLogger.ReportException(ex,
                "Произошла ошибка при получении фрагментов.");
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "Произошла ошибка при получении фрагментов.");
        }
    }

    private static List<ArchiveDateTimeInterval> RequestIntervals(List<Guid> channelIds,
        DateTime start, DateTime end, ServerUrls servers, ArchiveTypes archiveType, AuthInfo authInfo)
    {
        var request = new ArchiveDateTimeIntervalsRequest(
            servers, channelIds, start, end, archiveType, authInfo);
        // Each request has a 30 s timeout, inside the 60 s overall wait used for parallel loads.
        request.TimeoutMs = 30000;
        using (var executor = new RequestExecutor(request))
        {
            // A result that is null or not a List<ArchiveDateTimeInterval> gives an empty list. A
            // valid one is returned as a new list built with ToList.
            var received = executor.Execute() as List<ArchiveDateTimeInterval>;
            if (received != null)
            {
                return received.ToList();
            }
        }
        return new List<ArchiveDateTimeInterval>();
    }

    #endregion
}
