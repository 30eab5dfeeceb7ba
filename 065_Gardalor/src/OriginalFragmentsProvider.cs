/*
 * Collects video fragments for one channel and time range from every remote archive the helper
 * lists, then returns one sorted list passed through
 * ArchiveFragmentUtils.TrimOverlappingFragments. With exactly one archive the query runs on the
 * calling thread. With any other count, each archive gets its own long-running task, and the
 * caller waits at most 60 seconds for all of them together. Every task appends to one list guarded
 * by a lock object created per call, and the final copy and sort take that same lock. Archives
 * whose URL is not available add nothing, and failures are reported rather than thrown, except
 * OutOfMemoryException.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class OriginalFragmentsProvider : IFragmentsProvider
{
    private readonly IRemoteArchivesHelper _remoteArchivesHelper;

    public OriginalFragmentsProvider(IRemoteArchivesHelper remoteArchivesHelper)
    {
        if (remoteArchivesHelper == null)
        {
            throw new ArgumentNullException("remoteArchivesHelper");
        }

        _remoteArchivesHelper = remoteArchivesHelper;
    }

    public List<VideoFragment> GetOriginalFragments(Guid channelId, DateTime from, DateTime to, int interval, AuthInfo credentials)
    {
        object lockObject = new object();

        List<VideoFragment> fragments = new List<VideoFragment>();

        List<RemoteArchiveInfo> archives = _remoteArchivesHelper.GetFragments(channelId, credentials);

        // A count of zero takes the task branch; WaitAll on an empty array returns at once, so an
        // empty list goes to trimming.
        if (archives.Count == 1)
        {
            CollectFragments(channelId, from, to, interval, credentials, archives.First(), lockObject, fragments);
        }
        else
        {
            List<Task> tasks = new List<Task>();

            foreach (RemoteArchiveInfo archive in archives)
            {
                // Gives each lambda its own variable, so every task queries a different archive.
                RemoteArchiveInfo currentArchive = archive;

                Task task = new Task(() => CollectFragments(channelId, from, to, interval, credentials, currentArchive, lockObject, fragments), TaskCreationOptions.LongRunning);

                task.Start();

                tasks.Add(task);
            }

            // The boolean result is ignored, so a timeout is not an error. A task that finishes
            // after the copy below adds fragments nobody reads.
            Task.WaitAll(tasks.ToArray(), 60000);
        }

        lock (lockObject)
        {
            // Sorting a copy leaves the shared list free for late tasks that take the lock after
            // this block.
            List<VideoFragment> result = fragments.ToList();

            result.Sort();

            return ArchiveFragmentUtils.TrimOverlappingFragments(result);
        }
    }

    private void CollectFragments(Guid channelId, DateTime from, DateTime to, int interval, AuthInfo credentials, RemoteArchiveInfo archive, object lockObject, List<VideoFragment> fragments)
    {
        try
        {
            List<VideoFragment> received = _remoteArchivesHelper.IsUrlAvailable(archive.Url, credentials) ? RequestFragments(channelId, from, to, interval, archive.Url, archive.ArchiveType, credentials) : new List<VideoFragment>();

            lock (lockObject)
            {
                fragments.AddRange(received);
            }
        }
        catch (ServerConnectionException)
        {
            // A network failure only logs a warning, and that archive contributes no fragments.
            ErrorReporter.ReportWarning("Сетевая ошибка при получении фрагментов.");
        }
        catch (OutOfMemoryException)
        {
            // On the task branch this faults the task, so WaitAll throws an AggregateException to
            // the caller.
            throw;
        }
        catch (Exception exception)
        {
            ErrorReporter.ReportError(exception, "Произошла ошибка при получении фрагментов.");
        }
    }

    private List<VideoFragment> RequestFragments(Guid channelId, DateTime from, DateTime to, int interval, string url, ArchiveTypes archiveType, AuthInfo credentials)
    {
        // The 30-second per-request timeout fits inside the 60-second overall wait used for
        // several archives.
        GetFragmentsIntervalRequest request = new GetFragmentsIntervalRequest(url, channelId, from, to, interval, archiveType, credentials)
        {
            TimeoutMs = 30000
        };

        using (ServerRequestExecutor executor = new ServerRequestExecutor(request))
        {
            // Any other result, null included, falls through to an empty list.
            if (executor.Execute() is VideoFragment[] result)
            {
                return result.ToList();
            }
        }

        return new List<VideoFragment>();
    }
}
