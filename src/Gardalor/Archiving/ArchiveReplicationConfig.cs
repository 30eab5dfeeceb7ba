using System;
using System.IO;
using System.Xml.Serialization;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Whether manual replication is on for the archive ArchiveId, as the server keeps it in its own XML file
    /// (AppPaths.GetArchiveReplicationConfigFilePath). A file of another archive is not taken over by the server.
    /// </summary>
    public class ArchiveReplicationConfig
    {
        public Guid ArchiveId { get; set; }

        public bool IsEnableManualReplication { get; set; }

        /// <summary>Writes the config to path (a temporary file first, then put in place); false on failure.</summary>
        public bool Serialize(string path)
        {
            try
            {
                var tempPath = path + ".tmp";
                using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                    new XmlSerializer(typeof(ArchiveReplicationConfig)).Serialize(stream, this);
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(tempPath, path);
                return true;
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при записи файла конфигурации репликации архива " + path);
                return false;
            }
        }

        /// <summary>Reads the config from path; null when the file is missing or damaged.</summary>
        public static ArchiveReplicationConfig Deserialize(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return (ArchiveReplicationConfig)new XmlSerializer(typeof(ArchiveReplicationConfig)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при чтении файла конфигурации репликации архива " + path);
                return null;
            }
        }
    }
}
