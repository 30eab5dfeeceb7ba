/*
 * Wraps one RtspFrameReceiver built from a query and hands out PacketsReader instances over it. It
 * tracks each reader so that disposing the source disposes every reader still registered.
 * _syncRoot guards the reader list and the disposed flag, and readers remove themselves through
 * their Disposed event. When the receiver's session ends, StateChanged is raised with this source.
 * IsSameQuery compares another query against the receiver's current channel state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gardalor.ClientServer.Rtsp.Utils;
using Gardalor.Config;

internal class RtspSource : IDisposable {
    public event Action<RtspSource> StateChanged;

    /// <summary>
    /// This is the receiver's live ChannelState, which IsSameQuery treats as possibly null.
    /// </summary>
    public IMediaSource StreamParams { get { return _frameReceiver.ChannelState; } }

    private readonly IChannelAccess _configsProvider;

    private bool _isDisposed;
    private readonly List<IFrameDataReader> _readers = new List<IFrameDataReader>();
    private readonly object _syncRoot = new object();
    private readonly RtspFrameReceiver _frameReceiver;

    public RtspSource(
        RtspSourceParams rtspQueryParams, 
        IChannelAccess rtspServerConfigsProvider,
        Gardalor.IBytesMemoryManager bytesMemoryManager,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        FrameDecodingService frameDecodingService,
        int capacity
    ) {
        if (rtspQueryParams == null) throw new ArgumentNullException("rtspQueryParams");
        if (rtspServerConfigsProvider == null) throw new ArgumentNullException("rtspServerConfigsProvider");
        if (bytesMemoryManager == null) throw new ArgumentNullException("bytesMemoryManager");
        if (archiveFramesReceiverFabric == null) throw new ArgumentNullException("archiveFramesReceiverFabric");
        if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");
        _configsProvider = rtspServerConfigsProvider;
        _frameReceiver = new RtspFrameReceiver(rtspQueryParams, rtspServerConfigsProvider, bytesMemoryManager, archiveFramesReceiverFabric, frameDecodingService, capacity);
        // Unsubscribed in Dispose before the receiver is disposed.
        _frameReceiver.SessionEnded += OnSessionEnded;
    }

    public void Dispose() {
        try {
            lock (_syncRoot) {
                // A second call returns here, so the receiver and the readers are disposed only
                // once.
                if (_isDisposed) return;
                _isDisposed = true;
                
                _frameReceiver.SessionEnded -= OnSessionEnded;
                _frameReceiver.Dispose();
                // Dropping every subscriber means no StateChanged is delivered after disposal.
                StateChanged = null;

                // The loop iterates a snapshot because a reader that raises Disposed runs
                // OnReaderDisposed, which removes it from _readers. The lock is reentrant on the
                // same thread, so that handler does not block here.
                foreach (var sink in _readers.ToList()) {
                    sink.Dispose();
                }
                _readers.Clear();
            }
        } catch (Exception ex) {
            // Any exception from disposing the receiver or a reader is logged rather than
            // propagated.
            Logger.WriteExceptionInfo(ex, "RtspSource->Dispose");
        }
    }

    public bool IsSameQuery(RtspSourceParams queryParams) {
        try {
            // Resolves the channel the same way the validator does, so a query by number and a
            // query by Guid for the same channel compare equal.
            var channelDesc = RtspRequestValidator.FindChannel(queryParams, _configsProvider);
            if (channelDesc == null) return false;

            var source = _frameReceiver.ChannelState;
            lock (_syncRoot) {
                // A receiver with no channel state matches no query.
                if (source == null) return false;
                if (source.ChannelId != channelDesc.Id) return false;
                if (source.StreamType != queryParams.StreamType) return false;
                if (source.IsSoundOn != queryParams.IsSoundOn) return false;
                // Archive fields are compared only when either side is in archive mode; two live
                // queries match on channel, stream type and sound alone.
                if (queryParams.IsArchiveMode || source.IsArchive) {
                    // Speeds match within 0.001, so 1.0 and 1.0005 match, but 1.0 and 1.002 do
                    // not.
                    if (queryParams.IsArchiveMode != source.IsArchive ||
                        Math.Abs(source.Speed - queryParams.Speed) > 1e-3 ||
                        source.StartTime != queryParams.StartTime ||
                        source.IsAudioEnabled != queryParams.IsForward) {
                        return false;
                    }
                }
                return true;
            }
        } catch (Exception ex) {
            Logger.WriteExceptionInfo(ex, "RtspSource9");
            return false;
        }
    }

    public bool IsTrackEnabled(int trackIndex) {
        // The answer for the track index comes from the receiver's WaitForFrame.
        return _frameReceiver.WaitForFrame(trackIndex);
    }

    public IFrameDataReader CreateStream(ReadOnlyCollection<TrackReference> tracks, Gardalor.IBytesMemoryManager bytesMemoryManager) {
        lock (_syncRoot) {
            // No reader can be created once the source is disposed; the flag is read under the
            // same lock Dispose sets it under.
            ThrowIfDisposed();
            var sink = new PacketsReader(tracks, bytesMemoryManager, _frameReceiver);
            // The subscription lets a reader disposed on its own leave _readers.
            sink.Disposed += OnReaderDisposed;
            _readers.Add(sink);
            return sink;
        }
    }

    private void OnSessionEnded() {
        // The handler is copied locally so that Dispose clearing StateChanged between the check
        // and the call cannot cause a null invocation.
        var evt = StateChanged;
        if (evt != null) evt(this);
    }

    private void ThrowIfDisposed() {
        // Callers hold _syncRoot when calling this.
        if (_isDisposed) throw new RtspDisposedException("RtspSource");
    }

    private void OnReaderDisposed(IFrameDataReader reader) {
        lock (_syncRoot) {
            _readers.Remove(reader);
        }
    }
}
