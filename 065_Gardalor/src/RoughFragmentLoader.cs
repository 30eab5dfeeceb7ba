/*
 * Fetches coarse video fragment lists from several remote archives in parallel for one playback
 * start time and gathers one group per archive. LoadFragments starts a task per archive, and each
 * task calls LoadVeryFastFragment. That method queries the server and converts any returned
 * VideoFragment array through _FillArchiveInfo. Results meet in a list guarded by a single lock.
 * After a bounded wait, archives without a result get an empty group flagged true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.NewArchive;
using Gardalor.Shared;

internal class RoughFragmentLoader : IEventDescriptorProvider
{
    /// <summary>
    /// Used only to check whether an archive's servers are unregistered before querying them.
    /// </summary>
    private readonly IServerConnectionService _RemoteRemoteArchiveHelper;

    public RoughFragmentLoader(IServerConnectionService remoteArchivesHelper)
    {
        if (remoteArchivesHelper == null)
        {
            throw new ArgumentNullException("remoteArchivesHelper");
        }
        _RemoteRemoteArchiveHelper = remoteArchivesHelper;
    }

    /// <summary>
    /// The returned list is a copy in completion order, followed by fallback groups for archives
    /// that produced none.
    /// </summary>
    public List<ArchiveFragmentGroup> LoadFragments(PlaybackParams playbackParams, List<RemoteArchiveInfo> souseArchives)
    {
        var locker = new object();
        var newAchives = new List<ArchiveFragmentGroup>();
        var tasks = new List<Task>();

        foreach (var archive in souseArchives)
        {
            var localArchive = archive;
            // LongRunning hints that each archive should get its own thread, so a slow server does
            // not delay the queued work of the others.
            var task = new Task(() => {
                var loadedArchiveData = LoadVeryFastFragment(playbackParams, localArchive);
                lock (locker)
                {
                    newAchives.Add(loadedArchiveData);
                }
            }, TaskCreationOptions.LongRunning);
            task.Start();

            tasks.Add(task);
        }

        // Waits at most 30 seconds in total and ignores the result, so tasks still running carry
        // on and may add to newAchives later.
        Task.WaitAll(tasks.ToArray(), 30000);

        lock (locker)
        {
            // The copy is taken under the same lock, so a late task cannot change the list being
            // scanned or returned.
            var resultAchives = newAchives.ToList();
            foreach (var ar in souseArchives)
            {
                var rwrw = ar;
                // Matches by Servers: with three archives where one timed out, the result holds
                // two loaded groups plus one empty group flagged true.
                if (resultAchives.Find(_ => object.Equals(_.Archive.Servers, rwrw.Servers)) == null)
                {
                    resultAchives.Add(new ArchiveFragmentGroup(rwrw, new List<RecordFragment>(), true));
                }
            }

            return resultAchives;
        }
    }

    private ArchiveFragmentGroup LoadVeryFastFragment(PlaybackParams playbackParams, RemoteArchiveInfo archive)
    {
        var achiveFragments = new List<RecordFragment>();
        // Stays true unless the server answers with a VideoFragment array, so skipped, failed or
        // unexpected replies all yield true.
        var canUseRude = true;

        try
        {
            if (!_RemoteRemoteArchiveHelper.IsUnregisteredServer(archive.Servers, archive.AuthInfo))
            {
                var request = new GetFragmentsRudeRequest(archive.Servers, playbackParams.ChannelId,
                    archive.ArchiveKind, Gardalor.NewArchive.MediaTypes.Video, playbackParams.StartTime, archive.AuthInfo) {TimeoutMs = 10000};

                using (var client = new ServerClient(request))
                {
                    var result = client.Execute();
                    // Any other result, including null, leaves the fragment list empty.
                    if (result is VideoFragment[])
                    {
                        var fragments = _FillArchiveInfo(result as VideoFragment[]);
                        achiveFragments.AddRange(fragments);
                        canUseRude = false;
                    }
                }
            }
        }
        catch (Gardalor.ClientServer.ServerConnectionException) // сетевуха
        {
            ErrorLogger.ReportMessage("Сетевая ошибка при получении грубых фрагментов");
        }
        catch (OutOfMemoryException)
        {
            // Rethrown instead of logged, so the task faults rather than producing a group.
            throw;
        }
        catch (Exception e)
        {
            ErrorLogger.ReportException(e, "Не удачная попытка запроса грубых фрагментов видеоархива на сервер");
        }

        return new ArchiveFragmentGroup(archive, achiveFragments, canUseRude);
    }

    /// <summary>
    /// Keeps the input order and takes the begin and end timestamps from each fragment's links;
    /// empty input gives an empty list.
    /// </summary>
    private static IEnumerable<RecordFragment> _FillArchiveInfo(IEnumerable<VideoFragment> videoFragments)
    {
        var result = new List<RecordFragment>();

        foreach (var videoFragment in videoFragments)
        {
            var begin = videoFragment.begLink.timestmp;
            var end = videoFragment.endLink.timestmp;

            result.Add(new RecordFragment(begin, end, videoFragment.FragmentType));
        }

        return result;
    }
}

internal class ArchiveFragmentGroup
{
    private RemoteArchiveInfo _archiveInfo;
    private List<RecordFragment> _Fragments;
    private bool _canUseRude;

    public RemoteArchiveInfo Archive
    {
        get
        {
            return _archiveInfo;
        }

        private set
        {
            _archiveInfo = value;
        }
    }

    public List<RecordFragment> Fragments
    {
        get
        {
            return _Fragments;
        }

        private set
        {
            _Fragments = value;
        }
    }

    /// <summary>
    /// Returns the canUseRude value given to the constructor, which is true when no fragment array
    /// was received.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            return _canUseRude;
        }

        private set
        {
            _canUseRude = value;
        }
    }

    /// <summary>
    /// The list is stored as given rather than copied, so later changes by the caller show through
    /// Fragments.
    /// </summary>
    public ArchiveFragmentGroup(RemoteArchiveInfo archiveInfo, List<RecordFragment> achiveFragments, bool canUseRude)
    {
        if (archiveInfo == null)
        {
            throw new ArgumentNullException("archiveInfo");
        }
        if (achiveFragments == null)
        {
            throw new ArgumentNullException("achiveFragments");
        }
        Archive = archiveInfo;
        Fragments = achiveFragments;
        IsComplete = canUseRude;
    }
}
