using System;
using System.IO;
using System.Xml.Serialization;

namespace Gardalor.Archiving
{
    /// <summary>
    /// The server's archive settings, as kept in its XML file. A zero size or count means the archive's own default
    /// (worked out by whoever reads it); FirebirdConfig says where the event databases are served.
    /// </summary>
    public partial class ArchiveConfig
    {
        private string _filePath;

        public ArchiveConfig()
        {
        }

        public ArchiveConfig(string filePath)
        {
            _filePath = filePath;
        }

        public ArchiveConfig(string filePath, Guid archiveId)
        {
            _filePath = filePath;
            ArchiveId = archiveId;
        }

        public Guid ArchiveId { get; set; }

        /// <summary>When the new archive began; set once when the server first runs it.</summary>
        public DateTime? NewArchiveStartTime { get; set; }

        public int ArchiveQueueSizeInMb { get; set; }

        public int ArchiveQueueSize { get; set; }

        public int ArchiveFileSizeInMb { get; set; }

        public int ArchiveWriteBufferInBytes { get; set; }

        public int SequentialWriteFramesCount { get; set; }

        public int DeletePortionFilesCount { get; set; }

        public double TailFragmentationInMinutes { get; set; }

        public int MaxParallelTaskForLoadArchive { get; set; }

        public int FileLinksCacheSizeMb { get; set; }

        public int DelayLogTimeoutMs { get; set; }

        public double ArchiveMaxHoleSizeForDeepnessCalculationInDays { get; set; }

        public SemaphoreOptions SemaphoreOptions { get; set; } = new SemaphoreOptions();

        public ArchiveFirebirdConfig FirebirdConfig { get; set; } = new ArchiveFirebirdConfig();

        /// <summary>The server is rebooted when the archive's worker stops making progress.</summary>
        public bool IsRebootIfArchiveProblemDetected { get; set; }

        /// <summary>Writes the config to its file (a temporary file first, then put in place); false on failure.</summary>
        public bool Serialize()
        {
            try
            {
                var tempPath = _filePath + ".tmp";
                using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                    new XmlSerializer(typeof(ArchiveConfig)).Serialize(stream, this);
                if (File.Exists(_filePath))
                    File.Delete(_filePath);
                File.Move(tempPath, _filePath);
                return true;
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при записи файла конфигурации архива " + _filePath);
                return false;
            }
        }

        /// <summary>Reads the config from path; the config then saves to filePath. Null when the file is missing or damaged.</summary>
        public static ArchiveConfig Deserialize(string path, string filePath)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var config = (ArchiveConfig)new XmlSerializer(typeof(ArchiveConfig)).Deserialize(stream);
                    config._filePath = filePath;
                    return config;
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при чтении файла конфигурации архива " + path);
                return null;
            }
        }

        /// <summary>The Firebird server of the event databases. Embedded or local storage opens each database by its
        /// own path; a remote server finds it by file name under DatabaseStoragePath.</summary>
        public class ArchiveFirebirdConfig
        {
            public string Ip { get; set; } = "127.0.0.1";
            public int Port { get; set; } = 3050;
            public string User { get; set; }
            public string Password { get; set; }
            public bool IsEmbedded { get; set; }
            public bool IsLocalDatabaseStorage { get; set; } = true;
            public string DatabaseStoragePath { get; set; }
            public bool Pooling { get; set; } = true;
            public int MinPoolSize { get; set; }
            public int MaxPoolSize { get; set; } = 100;
            public int ConnectionTimeoutSeconds { get; set; } = 15;
            public int ConnectionLifeTimeSeconds { get; set; }
            public bool DisableForOldVersion { get; set; }
        }
    }
}
