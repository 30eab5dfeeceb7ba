using System;

namespace Gardalor
{
    /// <summary>
    /// The S.M.A.R.T. state of the hard disk a server drive lies on, as the server reports it (ServerInfo.HardDrivesSMART):
    /// IsDriveCorrect is null when the disk's health could not be read.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DriveHardwareSmartInfo
    {
        public string RelatedHardDiskPartitionsMounPoint { get; set; }

        public bool IsSMARTEnabled { get; set; }

        public bool? IsDriveCorrect { get; set; }
    }
}
