/*
 * Gathers record fragments for several archives in parallel. GroupFragments starts one
 * long-running task per ArchiveInfo, and each task calls GetRemoteArchiveSourceData. That method
 * asks the server for video fragments unless the helper reports the remote side disconnected, then
 * converts them through ParseFragmentData. Each task adds its group to a shared list under one
 * lock. After a bounded wait, any archive still without a group gets an empty one marked pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.NewArchive;

internal class ArchiveFragmentLoader : IFragmentsGrouper
{
    private readonly IRemoteArchivesHelper _remoteArchivesHelper;
    public ArchiveFragmentLoader(IRemoteArchivesHelper remoteArchivesHelper)
    {
        if (remoteArchivesHelper == null)
            throw new ArgumentNullException("remoteArchivesHelper");

        _remoteArchivesHelper = remoteArchivesHelper;
    }

    public List<ArchiveFragmentGroup> GroupFragments(PlaybackParams channelData, List<ArchiveInfo> arcInfos)
    {
        // Guards the shared list, because tasks add to it concurrently and late tasks may still be
        // adding while the result is copied.
        object syncLock = new object();
        List<ArchiveFragmentGroup> remoteArchiveSourceData = new List<ArchiveFragmentGroup>();

        List<Task> tasks = new List<Task>();
        foreach (var curArcInfo in arcInfos)
        {
            var info = curArcInfo;
            var t = new Task(() =>
            {
                var rasd = GetRemoteArchiveSourceData(channelData, info);
                lock (syncLock)
                { remoteArchiveSourceData.Add(rasd); }
            }, TaskCreationOptions.LongRunning);
            t.Start();
            tasks.Add(t);
        }
        // Waits at most 30 seconds. Running tasks are not cancelled, and anything they add after
        // the copy below is left out of the returned list.
        Task.WaitAll(tasks.ToArray(), 30000);

        lock (syncLock)
        {
            var result = remoteArchiveSourceData.ToList();
            foreach ( var curArchInfo  in arcInfos )
            {
                // Matches by id. For example, with three archives and two finished in time, the
                // third gets an empty pending group; a duplicate id counts as present once either
                // copy has a group.
                if (result.Find(i => i.ArchiveInfo.id == curArchInfo.id) == null)
                    result.Add(new ArchiveFragmentGroup(curArchInfo, new List<RecordFragment>(),true));
            }
            return result;
        }
    }

    private ArchiveFragmentGroup GetRemoteArchiveSourceData(PlaybackParams channelData, ArchiveInfo info)
    {
        var achiveFragments = new List<RecordFragment>();
        // Starts true, so a disconnected remote, a reply that is not a VideoFragment array, or a
        // caught exception all yield a pending group.
        bool needLocalRudesForArchive = true;
        try
        {
            if (!_remoteArchivesHelper.IsRemoteDisconnected(info.id, info.RemoteDeviceId))
            {   
            GetFragmentsRudeRequest rudeRequest = new GetFragmentsRudeRequest(info.id, channelData.sourceId, info.BeginTime, MediaTypes.Video, channelData.MicroSeconds,info.RemoteDeviceId);
            {
                // Per-request timeout of 10 s, well inside the 30 s overall wait.
                rudeRequest.TimeoutMs = 10000;
                using (ServerRequestExecutor request = new ServerRequestExecutor(rudeRequest))
                {
                    var fragments = request.ReadObject() as VideoFragment[];
                    if (fragments != null)
                    {
                        var needFragments = ParseFragmentData(fragments);
                        achiveFragments.AddRange(needFragments);
                        needLocalRudesForArchive = false;
                    }
                }
            }
            }
        }
        catch (ServerConnectionException)
        {
            ErrorReporter.LogWarning("Сетевая ошибка при получении грубых фрагментов");

        }
        catch (OutOfMemoryException) { throw; }
        catch (Exception ex)
        {
            ErrorReporter.LogError(ex, "Не удачная попытка запроса грубых фрагментов видеоархива на сервер");
        }
        var result = new ArchiveFragmentGroup(info, achiveFragments, needLocalRudesForArchive);
        return result;
    }

    private static IEnumerable<RecordFragment> ParseFragmentData(IEnumerable<VideoFragment> fragments)
    {
        var res = new List<RecordFragment>();
        foreach (var videoFragment in fragments)
        {
            var bTime = videoFragment.begLink.timestmp;
            var eTime = videoFragment.endLink.timestmp;
            res.Add(new RecordFragment(bTime, eTime, videoFragment.FragmentType));
        }
        return res;
    }

}
