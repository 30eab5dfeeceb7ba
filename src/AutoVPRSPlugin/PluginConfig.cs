using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using AutoVPRSPlugin.Database;
using Gardalor;
using Gardalor.Archiving;
using PlateRecognition.Common;

namespace AutoVPRSPlugin
{
    /// <summary>
    /// The plate file window's own options (pages' sizes, the archive's last filter, the events viewer's cameras), kept
    /// between runs in AutoVPRSPlugin.conf beside the program, as the face client's PluginConfig (038) keeps its own.
    /// </summary>
    [Serializable]
    public class PlateClientConfig
    {
        public CatalogConfig CatalogConfig = new CatalogConfig();
        public ObserveConfig ObserveConfig = new ObserveConfig();
        public ArchiveConfig ArchiveConfig = new ArchiveConfig();
    }

    [Serializable]
    public class CatalogConfig
    {
        public int RecordsPerPage;
    }

    [Serializable]
    public class ObserveConfig
    {
        public int RecordsPerPage;
        public List<RawChannelInfo> SelectedRealTimeVideoViewers = new List<RawChannelInfo>();
    }

    [Serializable]
    public class ArchiveConfig
    {
        public int RecordsPerPage;
        public DbFilter Filter;
    }

    public static class PluginConfig
    {
        private const string ConfigName = "AutoVPRSPlugin.conf";

        public static PlateClientConfig Config = new PlateClientConfig();

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigName);

        public static void SaveConfig()
        {
            try
            {
                lock (Config)
                {
                    using (var stream = new FileStream(FilePath, FileMode.Create))
                        new BinaryFormatter().Serialize(stream, Config);
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, string.Empty);
            }
        }

        /// <summary>A missing or unreadable file leaves the defaults.</summary>
        public static void LoadConfig()
        {
            try
            {
                lock (Config)
                {
                    if (!File.Exists(FilePath))
                        return;
                    using (var stream = new FileStream(FilePath, FileMode.Open))
                        Config = new BinaryFormatter().Deserialize(stream) as PlateClientConfig ?? new PlateClientConfig();
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, string.Empty);
            }
        }
    }
}
