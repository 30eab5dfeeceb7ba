using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Gardalor.ClientServer
{
    /// <summary>How urgent an update is.</summary>
    public enum AutoUpdateLevels
    {
        Regular,
        Critical,
        Beta
    }

    /// <summary>What an update installs: the client program, or the whole package.</summary>
    public enum AutoUpdateType
    {
        Client,
        Package
    }

    /// <summary>The update a client asks about.</summary>
    [Serializable]
    [GardalorSerializable]
    public class UpdateType
    {
        public AutoUpdateLevels UpdateLevel { get; set; }

        public bool Is64Bit { get; set; }

        public AutoUpdateType UpdateTargetType { get; set; }
    }

    /// <summary>
    /// The client update package this server holds: the folder and version the updater registers in the machine's
    /// registry (071's NvrServerUpdaterWindows: HKLM, 32-bit view, SOFTWARE\Brirarel\BrirarelClientUpdate, values Path
    /// and Version). An update's file is the folder's installer named as the updater finds its installers
    /// ("*client *installer*.exe", "*package *installer*.exe" by the update's target type); the package has no levels
    /// and serves both platforms. A client is to update when its version is older than the package's.
    /// </summary>
    public static class AutoUpdateChecker
    {
        internal const string RegistryKeyPath = @"SOFTWARE\Brirarel\BrirarelClientUpdate";

        private static string ReadRegistered(string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(RegistryKeyPath))
                return key == null ? null : key.GetValue(name) as string;
        }

        private static System.Version PackageVersion
        {
            get
            {
                System.Version version;
                return System.Version.TryParse(ReadRegistered("Version") ?? string.Empty, out version) ? version : null;
            }
        }

        private static string PackageFolder
        {
            get
            {
                var path = ReadRegistered("Path");
                return string.IsNullOrEmpty(path) || !Directory.Exists(path) ? null : path;
            }
        }

        /// <summary>Whether a client update package is registered, of the version given or newer (any, for null).</summary>
        public static bool CheckExistsLocalUpdates(System.Version minVersion)
        {
            var version = PackageVersion;
            return PackageFolder != null && version != null && (minVersion == null || version >= minVersion);
        }

        /// <summary>Reads the registered package's version into the updates known: false when it cannot be read.</summary>
        public static bool MergeLocalUpdatesFile()
        {
            return PackageVersion != null;
        }

        public static bool IsExistsUpdate(UpdateType updateType)
        {
            return GetUpdatePath(updateType) != null;
        }

        public static bool HaveUpdates(UpdateType updateType)
        {
            return CheckExistsLocalUpdates(null) && IsExistsUpdate(updateType);
        }

        /// <summary>The update's installer in the registered package's folder; null when there is none.</summary>
        public static string GetUpdatePath(UpdateType updateType)
        {
            var folder = PackageFolder;
            if (folder == null)
                return null;
            var pattern = "*" + updateType.UpdateTargetType.ToString().ToLowerInvariant() + " *installer*.exe";
            return Directory.GetFiles(folder, pattern).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        /// <summary>Whether a client of this version is to update: the registered package is newer.</summary>
        public static bool IsUpdateRequired(string clientVersion)
        {
            System.Version client;
            var package = PackageVersion;
            return package != null && System.Version.TryParse(clientVersion ?? string.Empty, out client) && client < package;
        }

        /// <summary>Whether the client of this version is updated on its own (the package is newer than it).</summary>
        public static bool IsAppDdateHasAlwaysStatus(string appVersion)
        {
            return IsUpdateRequired(appVersion);
        }
    }

    /// <summary>A client's request for an update's installer (DownloadUpdateRequestProcessor: sent in chunks).</summary>
    [Serializable]
    [GardalorSerializable]
    public class DownloadUpdateRequest : ServerRequest
    {
        public DownloadUpdateRequest(string serverUrl, AuthInfo authInfo, UpdateType updateType)
            : base(serverUrl, authInfo)
        {
            UpdateType = updateType;
        }

        public UpdateType UpdateType { get; set; }
    }

    /// <summary>A piece of a file sent to a client: its bytes, where they stand in the file and the file's size.</summary>
    [Serializable]
    [GardalorSerializable]
    public class FileChunk
    {
        public byte[] Chunk { get; set; }

        public long FileSize { get; set; }

        public long Offset { get; set; }
    }
}

namespace Gardalor.ClientServer.Requests
{
    /// <summary>A client's request whether it is to update itself on its own (AutoUpdateStatusRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class AutoUpdateStatusRequest : ServerRequest
    {
        public AutoUpdateStatusRequest(string serverUrl, AuthInfo authInfo, string productTypeVersion, bool is64Bit)
            : base(serverUrl, authInfo)
        {
            ProductTypeVersion = productTypeVersion;
            Is64Bit = is64Bit;
        }

        /// <summary>The client's version.</summary>
        public string ProductTypeVersion { get; set; }

        public bool Is64Bit { get; set; }
    }
}

namespace Gardalor.ClientServer.Responses
{
    public enum AutoUpdateStatus
    {
        NotAutoUpdate,
        AutoUpdate
    }

    [Serializable]
    [GardalorSerializable]
    public class AutoUpdateStatusResponse
    {
        public AutoUpdateStatusResponse(AutoUpdateStatus status)
        {
            Status = status;
        }

        public AutoUpdateStatus Status { get; private set; }
    }
}
