using System;
using System.Collections.Generic;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;

namespace Gardalor.Archiving
{
    /// <summary>
    /// The server's archive as the interactive search reads it (used by 088's InteractiveSearchWorker and
    /// PostgreSqlMotionStorage): the archive manager's events database searched as the archive manager of 085's version
    /// searches it for the interactive search (GetLastArchiveTime, SearchInteractiveFramePartsByTime,
    /// SearchInteractiveFrameParts): without a started events database nothing is found.
    /// </summary>
    public class ArchiveSource
    {
        private readonly ArchiveManager2 _archive;

        public ArchiveSource(ArchiveManager2 archive)
        {
            if (archive == null)
                throw new ArgumentNullException("archive");
            _archive = archive;
        }

        /// <summary>The time of the archive's first frame on its drives (null for an empty archive).</summary>
        public DateTime? GetTimeStart()
        {
            var drives = _archive.DriveCollection;
            return drives == null ? null : drives.GetMinTime();
        }

        /// <summary>The tracker's saved track elements of the channels (the next portion of the search).</summary>
        public int GetPortion(List<Guid> channels, InteractiveSearchParams searchParams, ArchiveTypes archiveType, out List<FramePartLink> links)
        {
            var queryService = _archive.QueryService;
            if (queryService == null)
            {
                links = null;
                return 0;
            }
            return queryService.FindTrackedElements(ArchiveManager2.ServerSourceId, channels, searchParams, archiveType, out links);
        }

        /// <summary>The saved frame parts of the channels (the frames the search asks for).</summary>
        public int FindFramesInArchive(List<Guid> channels, InteractiveSearchParams searchParams, ArchiveTypes archiveType, ref List<FramePartLink> links)
        {
            var queryService = _archive.QueryService;
            if (queryService == null)
            {
                links = null;
                return 0;
            }
            return queryService.FindFaceDetections(ArchiveManager2.ServerSourceId, channels, searchParams, archiveType, out links);
        }
    }
}
