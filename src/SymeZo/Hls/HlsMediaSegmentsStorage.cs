/*
 * Buffers finished transport segments and turns them into the sliding window that playlists are
 * built from. AddSegment puts producer segments into a source queue. Each playlist request first
 * trims segments that were already served from the front of the window, then moves queued segments
 * in and rebuilds the playlist snapshot. Segments served by name are tracked with a lifetime in a
 * separate list. A manual reset event pauses producers while too many segments wait in the queue.
 * Every public method takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Timers;
using SymeZo.Hls.FFmpeg;
using SymeZo.Hls.Utils;


using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.NewArchive;
using Gardalor.IpDevices;
using SymeZo;
using SymeZo.Utils;


namespace SymeZo.Hls
{
    class HlsMediaSegmentsStorage  
    {
        /// <summary>
        /// PlaylistAddSegments fills while Count &lt;= 6, so the window can reach 7 entries.
        /// </summary>
        private const int MaxPlayListEntery = 6;
        /// <summary>
        /// Trimming never leaves fewer than this many entries in the window.
        /// </summary>
        private const int MinPlayListEntery = 4;

        /// <summary>
        /// Media sequence number of the first entry in the window. It grows by the number of
        /// entries trimmed.
        /// </summary>
        private Int64 _playListMediaSequence = 0;

        /// <summary>
        /// Starts signalled so producers are not blocked before any segment exists.
        /// </summary>
        private readonly ManualResetEvent _tooMuchSegmentsWaitHandle = new ManualResetEvent(true);

        private readonly Queue<MpegTranportStreamSegment> _sourceSegments = new Queue<MpegTranportStreamSegment>();

        private readonly List<MpegTranportStreamSegment> _playListSegments = new List<MpegTranportStreamSegment>();

        /// <summary>
        /// Segments already handed out, in the order they were first served. The last entry decides
        /// how far the window is trimmed.
        /// </summary>
        private readonly List<HlsSegmentWithLifeTime> _sendedSegments = new List<HlsSegmentWithLifeTime>();

        private readonly HlsWorkerParameters _parameters;

        private HlsPlayListWithLifeTime _hlsPlayListWithLifeTime = null;

        private readonly object _objLocker = new object();

        /// <summary>
        /// Set once the producer reports no more segments. Later playlists then end with ENDLIST.
        /// </summary>
        private bool _noWaitNewSegments = false;

        public HlsMediaSegmentsStorage(HlsWorkerParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            _parameters = parameters;
        }

        /// <summary>
        /// Returns false on timeout. Callers then skip that iteration and re-check termination.
        /// </summary>
        public bool WaitIfTooMuchSegments(int maxWaitTimeoutMs)
        {
            return _tooMuchSegmentsWaitHandle.WaitOne(maxWaitTimeoutMs);
        }

        public void AddSegment(MpegTranportStreamSegment segment)
        {
            lock (_objLocker)
            {
                _sourceSegments.Enqueue(segment);
                CheckSegments();
            }
        }

        public void NoWaitNewSegments()
        {
            lock (_objLocker)
            {
                _noWaitNewSegments = true;
            }
        }

        public HlsSegmentWithLifeTime GetHlsSegmentWithLifeTimeByName(string segmentName)
        {
            lock (_objLocker)
            {
                // Only segments already in the window can be served. A segment still waiting in
                // the source queue throws.
                var segment = _playListSegments.Find(info => info.Name == segmentName);
                if (segment == null)
                {
                    throw new HlsException(string.Format("Segment by name:({0}) not found", segmentName));
                }

                if (!_sendedSegments.Exists(item => item.Segment == segment))
                {
                    // Uses the lifetime of the last built playlist, so a playlist must have been
                    // requested before any segment. Each segment gets only one tracking entry.
                    _sendedSegments.Add(new HlsSegmentWithLifeTime(_hlsPlayListWithLifeTime.LifeTimeSeconds, segment));
                }
                var playListSegmentWithLive = _sendedSegments.Find(item => item.Segment == segment);

                // Expired segments are refused rather than served.
                if (playListSegmentWithLive.CanBeRemoved)
                {
                    throw new HlsException(string.Format("Packed Segment by name:({0}) time is over", segmentName));
                }

                return playListSegmentWithLive;
            }
        }

        public HlsPlayListWithLifeTime GetHlsPlayListWithLifeTime(string playlistName)
        {
            
            lock (_objLocker)
            {
                // The order matters: trim first so there is room, then move queued segments in.
                // CheckSegments runs last because the queue may have shrunk, which releases
                // waiting producers.
                RemoveSendedSegments();
                PlaylistAddSegments();
                CheckSegments();

                // The snapshot is rendered from the current window. It throws when the window is
                // empty.
                _hlsPlayListWithLifeTime = new HlsPlayListWithLifeTime(_playListSegments, _playListMediaSequence, _parameters.IsArchiveMode, _noWaitNewSegments);
                return _hlsPlayListWithLifeTime;
            }
        }

        /// <summary>
        /// Everything up to the most recently served segment is dropped from the front, keeping at
        /// least 4 entries. Example: with 6 entries, sequence 10, and last served at index 2, 2
        /// entries are removed and the sequence becomes 12.
        /// </summary>
        private void RemoveSendedSegments()
        {
            var lastSendedSegment = _sendedSegments.LastOrDefault();
            if (lastSendedSegment != null && _playListSegments.Count > MinPlayListEntery)
            {
                // If the last served segment was already trimmed, IndexOf gives -1 and removeCount
                // becomes 0.
                int segmentIndex = _playListSegments.IndexOf(lastSendedSegment.Segment);

                int removeCount = Math.Min(segmentIndex + 1, _playListSegments.Count - MinPlayListEntery);
                _playListSegments.RemoveRange(0, removeCount);

                _playListMediaSequence = _playListMediaSequence + removeCount;
            }

            // Drops tracking entries whose lifetime is over. ToList lets the list be modified
            // while iterating.
            foreach (var playListSegmentWithLive in _sendedSegments.Where(itemSegment => itemSegment.CanBeRemoved).ToList())
            {
                _sendedSegments.Remove(playListSegmentWithLive);
            }
        }

        private void PlaylistAddSegments()
        {
            while (_sourceSegments.Any() && _playListSegments.Count <= MaxPlayListEntery)
            {
                var tempSegment = _sourceSegments.Dequeue();
                _playListSegments.Add(tempSegment);
            }
        }

        private void CheckSegments()
        {
            // With more than 18 queued segments, the handle is reset so WaitIfTooMuchSegments
            // blocks producers. At 18 or fewer, it is set again.
            if (_sourceSegments.Count > 18)
            {
                _tooMuchSegmentsWaitHandle.Reset();
            }
            else
            {
                _tooMuchSegmentsWaitHandle.Set();
            }
        }


    }
}
