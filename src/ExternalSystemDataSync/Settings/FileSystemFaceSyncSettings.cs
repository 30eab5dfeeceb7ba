/*
 * Settings for syncing faces from a file-system folder, holding only a path; property initializers
 * fix the name and id for every instance.
 */
using System;
using Gardalor;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Settings
{
    [AlarusSerializable]
    [JsonObject]
    [Serializable]
    public class FileSystemFaceSyncSettings : ExternalSystemSettings
    {
        public const string DefaultSystemName = "fileSystem";

        /// <inheritdoc />
        [JsonProperty("path", Order = -1)]
        public string Path { get; set; }

        private const string DefaultPath = @"C:\";
        
        /// <summary>
        /// The converter creates instances through this form, so the path stays C:\ unless the JSON
        /// sets it.
        /// </summary>
        public FileSystemFaceSyncSettings() : this(DefaultPath)
        {
        }

        public static string DefaultSettings
        {
            // Builds and serializes a fresh instance on every read, so the serialized instance
            // always carries the default path.
            get => JsonHelper.SerializeToStringAlarus(new FileSystemFaceSyncSettings());
        }
        
        /// <inheritdoc />
        [Obsolete] public override string Name { get; internal set; } = DefaultSystemName;

        /// <inheritdoc />
        [Obsolete] public override Guid Id { get; internal set; } = FaceProviderFactory.FileSystemSystemId;

        public FileSystemFaceSyncSettings(string path)
        {
            Path = path;
        }
    }
}
