/*
 * Describes one recorded archive span and yields the media path used to play it. A fragment that
 * has its own path returns that path directly. Otherwise the track path is returned with the
 * requested start and end times as a query. Equality covers both times and both paths.
 */
using System;
using Gardalor.IpDevices.Storage.Archive;

namespace MideDor.DevCon.PSIA.Archive {
    [Serializable]
    public class PsiaArchiveFragment : ArchiveFragment {
        /// <summary>
        /// NonSerialized: after deserialization both paths are null, so GetMediaPath returns only
        /// the time query.
        /// </summary>
        [NonSerialized]
        private readonly string _mediaPathOfArchiveFragment;

        [NonSerialized]
        private readonly string _mediaPathOfArchiveTrack;

        public PsiaArchiveFragment(DateTime startTime, DateTime endTime, string mediaPathOfArchiveFragment, string mediaPathOfArchiveTrack)
            : base(startTime, endTime) {
            _mediaPathOfArchiveFragment = mediaPathOfArchiveFragment;
            _mediaPathOfArchiveTrack = mediaPathOfArchiveTrack;
        }

        public string GetMediaPath(DateTime actualStartDateTime, DateTime actualEndDateTime) {
            // An empty fragment path counts as absent. The times use the format
            // yyyyMMddTHHmmss.ffff, and the Z is a literal character, so the DateTime values are
            // printed without any UTC conversion.
            if (string.IsNullOrEmpty(_mediaPathOfArchiveFragment)) {
                return string.Format(@"{0}?starttime={1:yyyyMMddTHHmmss.ffffZ}&endtime={2:yyyyMMddTHHmmss.ffffZ}",
                                     _mediaPathOfArchiveTrack,
                                     actualStartDateTime,
                                     actualEndDateTime);
            }

            return _mediaPathOfArchiveFragment;
        }

        public override bool Equals(object obj) {
            var fragment = obj as PsiaArchiveFragment;

            if (fragment == null) return false;

            return StartTime == fragment.StartTime
                   && EndTime == fragment.EndTime
                   && _mediaPathOfArchiveTrack == fragment._mediaPathOfArchiveTrack
                   && _mediaPathOfArchiveFragment == fragment._mediaPathOfArchiveFragment;
        }
    }
}
