/*
 * Shares one RtspSource among all sessions that send the same query and tracks which sessions use
 * each source. OpenSession hands out a MediaSourcesProvider whose disposal calls RemoveSession.
 * BuildResult validates the query, reuses or creates the matching source and registers the session
 * with it. BuildResultWithRows finds that source again by its StreamParams and creates a stream. A
 * source is disposed when its last session leaves or when it raises StateChanged, and all map
 * access happens under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class RtspSourceStorage : IDisposable, ISessionProvider, IResultBuilder
{
    readonly int _timeoutMs;
    readonly IChannelAccess _channelAccess;
    readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    readonly FrameDecodingService _frameDecodingService;

    bool _isDisposed;

    /// <summary>
    /// Each shared source maps to the sessions currently using it; a source whose list becomes
    /// empty is removed and disposed.
    /// </summary>
    readonly Dictionary<RtspSource, List<IArchiveSessionReader>> _sessionsBySource
        = new Dictionary<RtspSource, List<IArchiveSessionReader>>();

    readonly object _syncRoot = new object();

    public RtspSourceStorage(
        int timeoutMs,
        IChannelAccess rtspServerConfigsProvider,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        FrameDecodingService frameDecodingService)
    {
        if (rtspServerConfigsProvider == null) throw new ArgumentNullException("rtspServerConfigsProvider");
        if (archiveFramesReceiverFabric == null) throw new ArgumentNullException("archiveFramesReceiverFabric");
        if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");

        _timeoutMs = timeoutMs;
        _channelAccess = rtspServerConfigsProvider;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _frameDecodingService = frameDecodingService;
    }

    public void Dispose()
    {
        try
        {
            lock (_syncRoot)
            {
                // The flag is set first, so a repeated Dispose returns at once and later calls
                // fail in ThrowIfDisposed.
                if (_isDisposed) return;
                _isDisposed = true;
                // Each source is detached from state changes and disposed, then the map is cleared.
                foreach (var source in _sessionsBySource.Keys.ToList())
                {
                    source.StateChanged -= OnSourceStateChanged;
                    source.Dispose();
                }
                _sessionsBySource.Clear();
            }
        }
        catch (Exception ex)
        {
            // Errors during teardown are logged here rather than propagated to the caller.
            Logger.WriteExceptionInfo(ex, "Rtsp(890)");
        }
    }

    IArchiveSessionReader ISessionProvider.OpenSession()
    {
        lock (_syncRoot)
        {
            // Each session is a new MediaSourcesProvider bound to this storage; when it disposes,
            // RemoveSession drops it from every source.
            var provider = new MediaSourcesProvider(this);
            provider.Disposing += RemoveSession;
            return provider;
        }
    }

    IMediaSource IResultBuilder.BuildResult(
        IArchiveSessionReader requestStatusChecker, string nameAndParams, Gardalor.IBytesMemoryManager memoryManager)
    {
        RtspSource msi;
        lock (_syncRoot)
        {
            RtspSourceParams mediaSourceInfoRes;
            ThrowIfDisposed();
            // A query that fails validation returns null without creating or registering anything.
            if (!RtspRequestValidator.TryParseQuery(nameAndParams, _channelAccess, out mediaSourceInfoRes))
                return null;

            // This is a linear search, so two clients asking with the same parameters share one
            // RtspSource.
            msi = _sessionsBySource.Keys.FirstOrDefault(f => f.IsSameQuery(mediaSourceInfoRes));
            if (msi == null)
            {
                msi = new RtspSource(
                    mediaSourceInfoRes,
                    _channelAccess,
                    memoryManager,
                    _archiveFramesReceiverFabric,
                    _frameDecodingService,
                    _timeoutMs);

                msi.StateChanged += OnSourceStateChanged;

                _sessionsBySource.Add(msi, new List<IArchiveSessionReader>());
            }

            var sessions = _sessionsBySource[msi];

            // A session that requests the same source twice is listed only once, so a single
            // RemoveSession fully detaches it.
            if (!sessions.Contains(requestStatusChecker))
                sessions.Add(requestStatusChecker);
        }

        // This runs after the lock is released, so whatever it does with the timeout does not hold
        // _syncRoot against other sessions; its return value is not used.
        msi.IsTrackEnabled(_timeoutMs);
        return msi.StreamParams;
    }

    IFrameDataReader IResultBuilder.BuildResultWithRows(
        IArchiveSessionReader requestStatusChecker, IMediaSource mediaSourceInfo,
        System.Collections.ObjectModel.ReadOnlyCollection<TrackReference> packets,
        Gardalor.IBytesMemoryManager memManager)
    {
        lock (_syncRoot)
        {
            ThrowIfDisposed();

            // Matching is by reference to the exact StreamParams object that BuildResult returned,
            // so a source removed since then gives ArgumentOutOfRangeException.
            var msi = _sessionsBySource.Keys.FirstOrDefault(f => f.StreamParams == mediaSourceInfo);

            if (msi == null)
                throw new ArgumentOutOfRangeException("mediaSourceInfo");

            return msi.CreateStream(packets, memManager);
        }
    }

    void RemoveSession(IArchiveSessionReader session)
    {
        lock (_syncRoot)
        {
            ThrowIfDisposed();

            // The loop runs over a snapshot because entries are removed from the dictionary inside
            // it, which would break a live enumeration.
            foreach (var pair in _sessionsBySource.ToList())
            {
                pair.Value.RemoveAll(f => f == session);
                if (pair.Value.Count == 0)
                {
                    _sessionsBySource.Remove(pair.Key);
                    pair.Key.Dispose();
                }
            }

        }
    }

    /// <summary>
    /// A source whose state changes is torn down: each of its sessions is disposed, its entry is
    /// removed, and the source is disposed even when it was no longer in the map.
    /// </summary>
    void OnSourceStateChanged(RtspSource msi)
    {
        lock (_syncRoot)
        {
            List<IArchiveSessionReader> sessions;
            if (_sessionsBySource.TryGetValue(msi, out sessions))
            {
                // A copy is iterated so the list can change while its sessions are being disposed.
                foreach (var session in sessions.ToList())
                    session.Dispose();
                sessions.Clear();
                _sessionsBySource.Remove(msi);
            }
            msi.Dispose();
        }
    }

    void ThrowIfDisposed()
    {
        if (_isDisposed) throw new ObjectDisposedException("Rtsp->Source Storage");
    }
}
