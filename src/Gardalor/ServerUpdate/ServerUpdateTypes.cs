using System;
using System.IO;
using System.Xml.Serialization;
using Gardalor.Server;

namespace Gardalor.ServerUpdate
{
    /// <summary>
    /// Where a server stands in receiving, applying or reverting an update package.
    /// </summary>
    public enum ServerUpdateStates
    {
        ServerIsUpToDate = 0,
        New,
        Downloading,
        Recieving,
        ServerRecieved,
        UpdatePackageAvailable,
        Updating,
        Upgrading,
        Reverting
    }

    /// <summary>
    /// How the last update or revert ended; the update scripts' exit codes map onto these.
    /// </summary>
    public enum ServerUpdateErrors
    {
        NoError = 0,
        Other,
        UpdaterNotStarted,
        Backup,
        Replace,
        SetData,
        RemoveTemporaryFolder,
        DefineCurrentVersionFolder
    }

    public enum ServerEditions
    {
        Normal = 0,
        Nvr
    }

    public enum OSType
    {
        Windows = 0,
        Linux
    }

    public enum Platforms
    {
        X32 = 0,
        X64
    }

    /// <summary>
    /// What a server build is: an update package fits a server only when all of these are the same.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerType
    {
        public InstallationTypes InstallationType { get; set; }
        public OSType OsType { get; set; }
        public ServerEditions ServerEdition { get; set; }
        public bool IsNvrMode { get; set; }
        public Platforms Platform { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ServerType;
            return other != null && InstallationType == other.InstallationType && OsType == other.OsType &&
                   ServerEdition == other.ServerEdition && IsNvrMode == other.IsNvrMode && Platform == other.Platform;
        }

        public override int GetHashCode()
        {
            return ((((int)InstallationType * 31 + (int)OsType) * 31 + (int)ServerEdition) * 31 + (IsNvrMode ? 1 : 0)) * 31 + (int)Platform;
        }
    }

    /// <summary>
    /// A server's update status as sent to clients.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerUpdateInfo
    {
        public Guid ServerId { get; set; }
        public string ServerName { get; set; }
        public string ServerVersion { get; set; }
        public ServerType ServerType { get; set; }
        public ServerUpdateStates ServerUpdateState { get; set; }
        public string DownloadedUpdateVersion { get; set; }
        public string RevertVersion { get; set; }
        public bool IsRevertPossible { get; set; }
        public ServerUpdateErrors Error { get; set; }
    }

    /// <summary>
    /// The metadata.xml an update package carries: the version it installs and the server build it is for.
    /// </summary>
    [Serializable]
    public class UpdatePackageMetadata
    {
        public string Version { get; set; }
        public ServerType ServerType { get; set; }

        public static UpdatePackageMetadata CreateFromXmlString(string xml)
        {
            using (var reader = new StringReader(xml))
                return (UpdatePackageMetadata)new XmlSerializer(typeof(UpdatePackageMetadata)).Deserialize(reader);
        }
    }

    /// <summary>
    /// Gives a server's current update status.
    /// </summary>
    public interface IUpdateInfoSource
    {
        ServerUpdateInfo GetServerUpdateInfo();
    }

    /// <summary>
    /// A server update, revert or status query that failed.
    /// </summary>
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }

        public UpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
