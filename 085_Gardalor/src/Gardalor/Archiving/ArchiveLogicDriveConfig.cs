using System;

namespace Gardalor.Archiving
{
    /// <summary>A logic drive of an archive: the folder its files go to, whose archive it is, its own id and the id of its current database.</summary>
    public class ArchiveLogicDriveConfig
    {
        public string ArchiveBaseDirectory { get; set; }

        public Guid ArchiveId { get; set; }

        public Guid ArchiveLogicDriveId { get; set; }

        public Guid CurId { get; set; }
    }
}
