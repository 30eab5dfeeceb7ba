/*
 * Gathers the video fragments a channel has in its remote archives over a time interval.
 * GetOriginalFragments asks the connection service for the channel's archive sources and runs
 * SharedReception for each one: on the calling thread when there is exactly one source, and on
 * separate tasks otherwise. Every worker appends to one shared list under a lock, and the merged
 * result is then sorted and its overlaps trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Archiving;
using Gardalor.ClientServer.ClientLib;
using Gardalor.NewArchive;
// The other version's name of the one-request client (065's RequestExecutor).
using ServerRequestExecutor = Gardalor.ClientServer.RequestExecutor;

/// <summary>
/// Загружает из архивов клипы и выдаёт информацию о них наружу.
/// </summary>
public class FragmentLoader : IFragmentsReceiver
{
    private readonly IServerConnectionService _remArcHelper;

    public FragmentLoader(IServerConnectionService remArcHelper)
    {
        if (remArcHelper == null)
            throw new ArgumentNullException("remoteArchivesHelper");

        _remArcHelper = remArcHelper;
    }

    public List<VideoFragment> GetOriginalFragments(Guid channelGuid, DateTime begin, DateTime end, int urlIndex, AuthInfo authInfo)
    {
        // The lock object and the list are created for each call, so separate calls never share
        // them.
        object syncRoot = new object();
        List<VideoFragment> fragments = new List<VideoFragment>();

        List<RemoteArchiveInfo> _remArcRange = _remArcHelper.GetArchiveSources(channelGuid, authInfo);

        // A single source runs on the calling thread, with no task and no 60-second limit.
        if (_remArcRange.Count == 1)
        {
            SharedReception(channelGuid,
                            begin,
                            end,
                            urlIndex,
                            authInfo,
                            _remArcRange.First(),
                            syncRoot,
                            fragments);
        } else
        {
            List<Task> tasks = new List<Task>();
            foreach (RemoteArchiveInfo curRange in _remArcRange)
            {
                // Each source gets its own long-running task, and each lambda captures the
                // curRange of its own iteration.
                Task task = new Task(() => SharedReception(channelGuid,
                                                           begin,
                                                           end,
                                                           urlIndex,
                                                           authInfo,
                                                           curRange,
                                                           syncRoot,
                                                           fragments), TaskCreationOptions.LongRunning);
                task.Start();
                tasks.Add(task);
            }

            // The wait returns after at most 60 seconds and its result is ignored, so the method
            // goes on with whatever has arrived. With zero sources the array is empty and the wait
            // returns at once. A faulted task, such as one from a rethrown OutOfMemoryException,
            // makes the wait throw an AggregateException.
            Task.WaitAll(tasks.ToArray(), 60000);
        }

        // Tasks still running after the timeout can still add fragments, so the list is copied
        // under the same lock before it is sorted by VideoFragment's default ordering and trimmed.
        lock (syncRoot)
        {
            List<VideoFragment> videoFragments = fragments.ToList();
            videoFragments.Sort();
            return ArchiveFragmentUtils.TrimOverlappingVideoFragments(videoFragments);
        }
    }

    /// <summary>
    /// Получает фрагменты из одного архива и добавляет их в общий список.
    /// </summary>
    private void SharedReception(Guid cameraId, DateTime begin, DateTime end, int max, AuthInfo authInfo,
                                    RemoteArchiveInfo remArcRange, object bank, List<VideoFragment> fragments)
    {
        try
        {
            // A source whose servers are not registered adds nothing and sends no request.
            List<VideoFragment> received = _remArcHelper.IsUnregisteredServer(remArcRange.Servers, authInfo) ?
                                                            new List<VideoFragment>() :
                                                            ReceiverReceiving(cameraId, begin, end, max, remArcRange.Servers, remArcRange.ArchiveKind, authInfo);
            lock (bank)
                fragments.AddRange(received);
        }
        catch (ServerConnectionException)
        {
            // A network failure is only logged. That source adds no fragments, and the other
            // sources are not affected.
            ErrorLogger.LogError("Сетевая ошибка при получении фрагментов.");
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory is the one error passed on to the caller or the task rather than
            // logged.
            throw;
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "Произошла ошибка при получении фрагментов.");
        }
    }

    /// <summary>
    /// Запрашивает у сервера фрагменты за интервал.
    /// </summary>
    private List<VideoFragment> ReceiverReceiving(Guid cameraId, DateTime begin, DateTime end, int max, ServerUrls urls, ArchiveTypes archiveType, AuthInfo authInfo)
    {
        GetFragmentsIntervalRequest request = new GetFragmentsIntervalRequest(urls, cameraId, begin, end, max, archiveType, authInfo);
        // Each request may take up to 30 seconds, which is half of the overall wait in
        // GetOriginalFragments.
        request.TimeoutMs = 30000;

        using (ServerRequestExecutor executor = new ServerRequestExecutor(request))
            if (executor.Execute() is VideoFragment[] fragments)
                return fragments.ToList();

        return new List<VideoFragment>();
    }
}
