using System;
using System.IO;

namespace Gardalor.ClientServer
{
    /// <summary>A drive of the server's computer as a client sees it: its name, kind, and total and free space in megabytes.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveDriveInfo
    {
        public string Name { get; set; }

        public int TotalSize { get; set; }

        public int FreeSpace { get; set; }

        public DriveType DriveType { get; set; }
    }
}
