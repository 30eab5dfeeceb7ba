/*
 * Archive fragment that adds a media path to the start and end times held by the base class; the
 * path is set once in the constructor and exposed read-only, and the type is marked Serializable.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;

namespace MideDor.DevCon.Melnonex.Cam.Archive
{
    [Serializable]
    public class ArchiveFragmentMediaPath : ArchiveFragment
    {
        private readonly string _mediaPath;
        public string MediaPath { get { return (_mediaPath); } }
        public ArchiveFragmentMediaPath(DateTime startTime, DateTime endTime, string mediaPath)
            : base(startTime, endTime)
        {
            this._mediaPath = mediaPath;
        }
    }
}
