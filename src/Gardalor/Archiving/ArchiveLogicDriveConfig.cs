using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A logic drive of an archive, as kept in its ArchiveLogicDrive.xml: the folder its files go to, whose archive and
    /// ring it is, its own id, its current and previous event databases (old archive) and its database list (new archive).
    /// </summary>
    public class ArchiveLogicDriveConfig
    {
        private string _filePath;

        public ArchiveLogicDriveConfig()
        {
        }

        public ArchiveLogicDriveConfig(string filePath)
        {
            _filePath = filePath;
        }

        public ArchiveLogicDriveConfig(string filePath, Guid archiveLogicDriveId, Guid ringId, string archiveBaseDirectory)
        {
            _filePath = filePath;
            ArchiveLogicDriveId = archiveLogicDriveId;
            RingId = ringId;
            ArchiveBaseDirectory = archiveBaseDirectory;
        }

        public string ArchiveBaseDirectory { get; set; }

        public Guid ArchiveId { get; set; }

        public Guid ArchiveLogicDriveId { get; set; }

        public Guid RingId { get; set; }

        public bool IsTemporalArchive { get; set; }

        public bool IsUseFirebird { get; set; }

        public Guid CurId { get; set; }

        public DateTime? CurStartTime { get; set; }

        public DateTime? CurFinishTime { get; set; }

        public Guid PrevId { get; set; }

        public DateTime? PrevStartTime { get; set; }

        public DateTime? PrevFinishTime { get; set; }

        public List<ArchiveDbConfig> ArchiveDbConfigList { get; set; }

        public void CurClear()
        {
            CurId = Guid.Empty;
            CurStartTime = null;
            CurFinishTime = null;
        }

        /// <summary>Makes the database with this id, over minTime..maxTime, the drive's current one.</summary>
        public void CurInit(Guid id, DateTime minTime, DateTime maxTime)
        {
            CurId = id;
            CurStartTime = minTime;
            CurFinishTime = maxTime;
        }

        public void PrevClear()
        {
            PrevId = Guid.Empty;
            PrevStartTime = null;
            PrevFinishTime = null;
        }

        /// <summary>
        /// Stretches the new archive's current database (the last one added to the list) to time: its finish moves up
        /// to time, and a database without a start starts there. Nothing is saved here.
        /// </summary>
        public void NewArchive_CurUpdateTimes(DateTime time)
        {
            if (ArchiveDbConfigList == null || ArchiveDbConfigList.Count == 0)
                return;
            var current = ArchiveDbConfigList[ArchiveDbConfigList.Count - 1];
            if (!current.StartTime.HasValue)
                current.StartTime = time;
            if (!current.FinishTime.HasValue || current.FinishTime.Value < time)
                current.FinishTime = time;
        }

        /// <summary>Writes the config to its file (a temporary file first, then put in place).</summary>
        public void Serialize()
        {
            var tempPath = _filePath + ".tmp";
            using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                new XmlSerializer(typeof(ArchiveLogicDriveConfig)).Serialize(stream, this);
            if (File.Exists(_filePath))
                File.Delete(_filePath);
            File.Move(tempPath, _filePath);
        }

        /// <summary>
        /// Reads the config from path; the config then saves to filePath. Null when the file is missing or damaged.
        /// </summary>
        public static ArchiveLogicDriveConfig Deserialize(string path, string filePath)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var config = (ArchiveLogicDriveConfig)new XmlSerializer(typeof(ArchiveLogicDriveConfig)).Deserialize(stream);
                    config._filePath = filePath;
                    return config;
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при чтении файла конфигурации логического диска " + path);
                return null;
            }
        }
    }

    /// <summary>One event database of a logic drive of the new archive.</summary>
    public class ArchiveDbConfig
    {
        public const int CurrentDbVersion = 1;

        public Guid DbId { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? FinishTime { get; set; }

        public bool NotInitialized { get; set; }

        public int DbVersion { get; set; }
    }

    /// <summary>
    /// One part (event database) of a logic drive: the old archive's current and previous ones, or one of the new
    /// archive's list.
    /// </summary>
    public class ArchiveLogicDrivePart
    {
        public ArchiveLogicDrivePart(Guid id, Guid logicDriveId, DateTime? startTime, DateTime? finishTime,
            bool isNewArchive = false, bool notInitialized = false, int dbVersion = 0)
        {
            Id = id;
            LogicDriveId = logicDriveId;
            StartTime = startTime;
            FinishTime = finishTime;
            IsNewArchive = isNewArchive;
            NotInitialized = notInitialized;
            DbVersion = dbVersion;
        }

        public Guid Id { get; }

        public Guid LogicDriveId { get; }

        public DateTime? StartTime { get; }

        public DateTime? FinishTime { get; }

        public bool IsNewArchive { get; }

        public bool NotInitialized { get; }

        public int DbVersion { get; }
    }
}
