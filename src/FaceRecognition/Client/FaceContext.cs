/*
 * Holds the analyst id, plugin tool set, database cache and presenter that face recognition client
 * code shares. Instances come only from the two Create factories, which take the cache from a
 * process-wide manager and then build the presenter over that cache. Temperature queries read
 * channel configuration through the tool set's config reader. User database settings are kept in a
 * text file in the temp folder, with reads and writes serialized by a lock.
 */
using System;
using System.IO;
using System.Linq;
using Gardalor;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Common;

namespace FaceRecognition.Client
{
    internal class FaceContext : IFaceContext
    {
        /// <summary>
        /// Reads and writes of the settings file share this lock, so they do not overlap within one
        /// instance. The lock is per instance, so separate contexts do not block each other.
        /// </summary>
        private object _configLocker = new object();
        public Guid AnalystId { get; }

        public IPluginClientToolSet PluginToolSet { get; }

        public FaceDatabaseClientCache DatabaseCache { get; }

        public IFaceDatabasePresenter DatabasePresenter { get; }

        private FaceContext(Guid analystId, IPluginClientToolSet pluginToolSet, FaceDatabaseClientCache faceDatabaseCache, IFaceDatabasePresenter databasePresenter)
        {
            this.AnalystId = analystId;
            this.PluginToolSet = pluginToolSet;
            this.DatabasePresenter = databasePresenter;
            this.DatabaseCache = faceDatabaseCache;
        }

        private static FaceDatabaseClientCache GetFaceDatabaseCache(IFaceDatabaseRemoteProvider remoteProvider)
        {
            return FaceDatabaseClientCacheManager.Instance.GetFaceDatabaseClientCache(remoteProvider);
        }

        public static IFaceContext Create(Guid analystId, IPluginClientToolSet pluginToolSet, Guid channelIdOrEmpty = default(Guid))
        {
            var faceDatabaseCache = GetFaceDatabaseCache(new FaceDatabaseRemoteProvider(analystId, pluginToolSet, channelIdOrEmpty));
            var faceDatabasePresenter = FaceDatabasePresenter.GetService(pluginToolSet, analystId, faceDatabaseCache);
            return new FaceContext(analystId, pluginToolSet, faceDatabaseCache, faceDatabasePresenter);
        }

        /// <summary>
        /// The description's PluginId is used as the AnalystId of the context.
        /// </summary>
        public static IFaceContext Create(FaceDatabaseDescription faceDatabaseDescription, IPluginClientToolSet pluginToolSet)
        {
            var faceDatabaseCache = GetFaceDatabaseCache(new FaceDatabaseRemoteProvider(faceDatabaseDescription, pluginToolSet));
            var faceDatabasePresenter = FaceDatabasePresenter.GetService(pluginToolSet, faceDatabaseDescription.PluginId, faceDatabaseCache);
            return new FaceContext(faceDatabaseDescription.PluginId, pluginToolSet, faceDatabaseCache, faceDatabasePresenter);
        }

        /// <summary>
        /// Returns true when at least one channel under the root configuration has this analyst
        /// attached and the thermal camera analyst enabled. It returns false when there are no
        /// channels.
        /// </summary>
        public bool IsTemperatureDetectionEnabled()
        {
            return PluginToolSet.ConfigReader.RootSecObjectDescription.GetAllChildrenChannelDescriptions().Any(desc =>
                desc.AttachedAnalysts.Contains(AnalystId) && BuiltInCameraSettingsProvider.IsThermalCameraAnalystEnabled(desc));
        }

        public bool IsTemperatureDetectionEnabledOnChannel(Guid channelId)
        {
            var channel = PluginToolSet.ConfigReader.FindChannel(channelId);
            return BuiltInCameraSettingsProvider.IsThermalCameraAnalystEnabled(channel);
        }

        public double GetAlarmTemperatureDegreesCelsiusOrDefault(Guid channelId)
        {
            var channel = PluginToolSet.ConfigReader.FindChannel(channelId);
            return FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(channel);
        }

        /// <summary>
        /// Returns the defaults when the file is missing or reading or parsing throws. Such
        /// exceptions are logged and never rethrown.
        /// </summary>
        public UserDatabaseSettings GetUserDatabaseState()
        {
            try
            {
                lock (_configLocker)
                {
                    // The file name is built the same way in SaveUserDatabaseState, and both must
                    // stay in sync.
                    string userSettingsFilePath = Path.Combine(Path.GetTempPath(), string.Format("{0}.cfg", "UserDatabaseSettings"));
                    if (File.Exists(userSettingsFilePath))
                    {
                        string[] conf = File.ReadAllLines(userSettingsFilePath);
                        return UserDatabaseSettings.FromLines(conf);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.LogException(exc, "Failed to read UserDatabaseSettings");
            }
            return UserDatabaseSettings.GetDefaultSettigns();
        }

        public bool SaveUserDatabaseState(UserDatabaseSettings settings)
        {
            try
            {
                lock (_configLocker)
                {
                    // The whole file is overwritten with settings.ToString(), which FromLines must
                    // be able to parse back.
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), string.Format("{0}.cfg", "UserDatabaseSettings")), settings.ToString());
                    return true;
                }
            }
            catch (Exception exc)
            {
                LogManager.LogException(exc, "Failed to save UserDatabaseSettings");
                // After logging, false tells the caller the settings were not saved.
                return false;
            }
        }
    }
}
