using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A configuring client's request for the drives of the server's computer with their health, or to format a drive
    /// (DriveHardwareRequestProcessor: keep-alive events while the format runs, then the drives anew).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DriveHardwareRequest : ServerRequest
    {
        public enum SetDriveHardwaresAction
        {
            Get,
            StartFormat
        }

        public DriveHardwareRequest(string serverUrl, AuthInfo authInfo, SetDriveHardwaresAction action, string driveName)
            : base(serverUrl, authInfo)
        {
            Action = action;
            DriveName = driveName;
        }

        public SetDriveHardwaresAction Action { get; set; }

        /// <summary>The drive to format (StartFormat).</summary>
        public string DriveName { get; set; }
    }
}
