/*
 * Holds the per-channel configuration of plate recognition: barrier control, motion direction,
 * dynamic and static analysis limits, country templates, auto-save and analysis-method flags. The
 * parameterless constructor fills in working defaults. Default() starts from those and overrides a
 * few with marker values, and the copy constructor clones an existing instance. Newer fields are
 * marked OptionalField so that older serialized streams still load, and OnDeserializedMethod then
 * repairs what such streams leave empty. SettingsAssigned, RequiredSettingAssigned and
 * MissedRequiredSettings record whether the values came from the user, and SetAssignedSettings
 * sets all three together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class ChannelSettings
    {
        /// <summary>
        /// Backed by the optional field _imageThreshold, so a stream without it deserializes to 0,
        /// which OnDeserializedMethod replaces with 40.
        /// </summary>
        public int ImageThreshold { get => _imageThreshold; set => _imageThreshold = value; }
        public Boolean PluginPlateAnaliseEnabled { get; set; }
        public Boolean PluginBarrierControlEnabled { get; set; }
        public Boolean PluginBarrierManualControlEnabled { get; set; }
        public Boolean PluginBarrierAutomaticControlEnabled { get; set; }
        public Boolean IsBarrierSupportAutoClose { get; set; }
        /// <summary>
        /// No range is enforced here; the constructor sets 30.
        /// </summary>
        public Int32 PluginBarrierAutomaticCloseTimeDely { get; set; }

        // Направление движения
        public Boolean PluginUseDirection { get; set; }
        public Util.VodiMotiondir PluginMotionDirection { get; set; }

        // Дополнительные опции - для модуля
        public Boolean ModuleEnableMotionDetector { get; set; }
        public Boolean ModuleEnableAutoScale { get; set; }
        public Boolean ModuleEnableDebugLog { get; set; }
        /// <summary>
        /// Nullable so that a third state besides on and off is kept; the constructor sets null and
        /// the copy constructor passes the value on unchanged.
        /// </summary>
        public Boolean? ModuleEnableFastMode { get; set; }




        // Для динамического анализа:
        public UInt32 DynamicOutputFrameCount { get; set; }
        /// <summary>
        /// DynamicOutputTimeout and DynamicDurationWithoutAccess both default to 2000000 in the
        /// constructor; no unit conversion happens in this class.
        /// </summary>
        public long DynamicOutputTimeout { get; set; }
        public long DynamicDurationWithoutAccess { get; set; }
        public long DynamicComparableTimeMax { get; set; }
        public UInt32 DynamicComparableSymbolsMin { get; set; }


        // Для статического анализа:
        public Double PlateScaleFactorWidth { get; set; }
        public Double PlateScaleFactorHeight { get; set; }
        public int PlatePixSizeMax { get; set; }
        public int PlatePixSizeMin { get; set; }
        public Boolean PlateExtraAngleAnalise { get; set; }
        public UInt32 PlateStarMax { get; set; }
        public UInt32 PlateProbabilityMin { get; set; }
        /// <summary>
        /// The constructor's range is 0.0 to 1.0. Default() narrows it to the DefaultMinWidth and
        /// DefaultMaxWidth markers, which MinWidthMissed and MaxWidthMissed then report as unset.
        /// </summary>
        public Double PlateMaxSize { get; set; }
        public Double PlateMinSize { get; set; }
        /// <summary>
        /// Created empty with capacity 20 by the constructor; the copy constructor's new list holds
        /// independent values, since Rect is a value type.
        /// </summary>
        public List<Rect> FrameAnalisedZones { get; set; }
        [Obsolete("Не используется с версии сдк 2.5.8")]
        public Boolean PlateInverseAnalise { get; set; }
        [Obsolete("Не используется с версии сдк 2.5.8")]
        public List<CheckedCountries> UsedCountries
        {
            get { return _userCountries; }
            set { _userCountries = value; }
        }

        private List<CheckedCountries> _userCountries;

        [Obsolete("Не используется с версии сдк 2.5.8")]
        public List<int> AvailableCountries;

        /// <summary>
        /// OptionalField lets streams written before this field existed still load; the field is
        /// then null until OnDeserializedMethod sets an empty list.
        /// </summary>
        [OptionalField]
        private List<AutoVPRSCountry> _autoVPRSCountries;

        /// <summary>
        /// Public field with no default; it stays null unless the copy constructor's source has a
        /// list to copy.
        /// </summary>
        public List<int> AvailableFeatures;

        public List<AutoVPRSCountry> AutoVPRSCountries
        {
            get { return _autoVPRSCountries; }
            set { _autoVPRSCountries = value; }
        }

        // Новая логика настройки стран
        public Boolean UseConfCountrySettings { get; set; } // использовать настройки стран из конфигурационных файлов

        // Защита от повторного обнаружения если обнаружение произошло раньше чем через указанные секунды 
        public double TimeSecNotRecognizeSamePlate { get; set; } 



        /// <summary>
        /// Auto-save is off by default. AutoSaveFullPath has no default and stays null, while
        /// AutoSaveMaxFolderSize defaults to 2000.
        /// </summary>
        public Boolean PluginUseAutoSave { get; set; }
        public string AutoSaveFullPath { get; set; }
        public int AutoSaveMaxFolderSize { get; set; }



        // Этот параметр
        // означает что настройки были назначены пользователем. (требуется для обратной совместимости)
        public Boolean SettingsAssigned { get => settingsAssigned; set => settingsAssigned = value; }
        /// <summary>
        /// The parameterless constructor sets this true and Default() sets it false;
        /// deserialization forces it back to true and empties MissedRequiredSettings.
        /// </summary>
        public Boolean RequiredSettingAssigned { get => requiredSettingAssigned; set => requiredSettingAssigned = value; }
        public string MissedRequiredSettings { get=> missedRequiredSettings; set => missedRequiredSettings = value; }

        /// <summary>
        /// These three fields back the assignment flags; as OptionalField they read as false or
        /// null from old streams, and OnDeserializedMethod then overrides them.
        /// </summary>
        [OptionalField]
        private bool settingsAssigned;
        [OptionalField]
        private bool requiredSettingAssigned;
        [OptionalField]
        private string missedRequiredSettings;

        [OptionalField]
        private int _imageThreshold;

        [OptionalField]  // для обратной совместимости
        bool _useDnnDetector;
        [OptionalField]  // для обратной совместимости
        PlateAnalyseMethod _analyseMethod;
        public bool UseDnnDetector { get => _useDnnDetector; set => _useDnnDetector = value; }
        public PlateAnalyseMethod AnalyseMethod { get=>_analyseMethod; set=>_analyseMethod=value; }

        /// <summary>
        /// Derived from _analyseMethod rather than stored: it reads true only for Dnn, and any
        /// assignment replaces the previous method with Dnn or Default. Example: with AnalyseMethod
        /// set to Dnn, assigning UseDnnAnalyser = false leaves AnalyseMethod at Default.
        /// </summary>
        public bool UseDnnAnalyser { get => _analyseMethod == PlateAnalyseMethod.Dnn; 
                                     set => _analyseMethod = value?PlateAnalyseMethod.Dnn:PlateAnalyseMethod.Default; }

        [OptionalField]  // для обратной совместимости
        bool _usePreciseAnalysis;
        [OptionalField]  // для обратной совместимости
        bool _useExtraAngleAnalysis;
        [OptionalField]  // для обратной совместимости
        bool _useExtraRangesAnalysis;
        public bool UsePreciseAnalysis { get => _usePreciseAnalysis;
                                         set => _usePreciseAnalysis = value; }
        public bool UseExtraAngleAnalysis { get => _useExtraAngleAnalysis;
                                            set => _useExtraAngleAnalysis = value; }
        public bool UseExtraRangesAnalysis { get => _useExtraRangesAnalysis;
                                             set => _useExtraRangesAnalysis = value; }

        /// <summary>
        /// Null from old streams; OnDeserializedMethod turns null into an empty string, which
        /// matches both constructors' default.
        /// </summary>
        [OptionalField]
        string _dbId;
        public string DbId{ get=>_dbId; set=>_dbId=value; }

        /// <summary>
        /// Sets the three assignment members in one call so they stay consistent; Settings uses it
        /// to mark a Default() instance as assigned while keeping its other two values.
        /// </summary>
        public void SetAssignedSettings(Boolean settingsAssigned, Boolean requiredSettingAssigned, String missedRequiredSettings)
        {
            SettingsAssigned = settingsAssigned;
            RequiredSettingAssigned = requiredSettingAssigned;
            MissedRequiredSettings = missedRequiredSettings;
        }



        /// <summary>
        /// Marker values compared by exact equality in MinWidthMissed and MaxWidthMissed; Default()
        /// stores them in PlateMinSize and PlateMaxSize, so a freshly defaulted channel reads as
        /// having no user-chosen size.
        /// </summary>
        const double DefaultMinWidth = 0.050002;
        const double DefaultMaxWidth = 0.49999;


        /// <summary>
        /// Builds the working defaults, some of which differ from Default(), which runs this
        /// constructor and then overrides a few. MissedRequiredSettings, AutoSaveFullPath,
        /// AvailableFeatures and the obsolete members keep their type defaults.
        /// </summary>
        public ChannelSettings()
        {
            PluginPlateAnaliseEnabled = true;
            PluginBarrierControlEnabled = false;
            PluginBarrierManualControlEnabled = true;
            PluginBarrierAutomaticControlEnabled = true;
            IsBarrierSupportAutoClose = true;
            PluginBarrierAutomaticCloseTimeDely = 30;
            DynamicDurationWithoutAccess = 2000000;
            DynamicOutputTimeout = 2000000;
            TimeSecNotRecognizeSamePlate = 0;
            DynamicOutputFrameCount = 6;
            PluginUseDirection = false;
            PluginMotionDirection = Util.VodiMotiondir.VodiK_NORTH_MDIR;
            PluginUseAutoSave = false;
            AutoSaveMaxFolderSize = 2000;

            ModuleEnableFastMode = null;
            ModuleEnableDebugLog = true;

            ModuleEnableAutoScale = true;
            ModuleEnableMotionDetector = false;

            PlateStarMax = 1;
            PlateProbabilityMin = 35;

            PlateMinSize = 0.0;
            PlateMaxSize = 1.0;

            FrameAnalisedZones = new List<Rect>(20);

            DynamicComparableSymbolsMin = 80;
            PlateScaleFactorWidth = -1;
            PlateScaleFactorHeight = -1;
            PlatePixSizeMax = -1;
            PlatePixSizeMin = -1;

            // Starts with a single country entry; Default() keeps it, and the copy constructor
            // copies this list while sharing its AutoVPRSCountry objects.
            AutoVPRSCountries = new List<AutoVPRSCountry>() { new AutoVPRSCountry() { DllName = "vpwi-ru.dll", AutoTemplates = new List<int>() { 1, 2 }, FeatureId = 4002 } };

            UseConfCountrySettings = false;
            
            // A directly constructed instance counts as user-assigned; Default() turns both flags
            // back to false.
            settingsAssigned = true;
            requiredSettingAssigned = true;
            _imageThreshold = 40;
            _useDnnDetector = false;
            _analyseMethod = PlateAnalyseMethod.Default;
            _dbId = string.Empty;
        }

        /// <summary>
        /// Copy constructor. The lists are copied into new List instances, but the AutoVPRSCountry
        /// items themselves are shared with the source. A null source list is not copied, so the
        /// new object keeps null there. The obsolete members are not copied.
        /// </summary>
        public ChannelSettings(ChannelSettings channelSettings)
        {
            PluginPlateAnaliseEnabled = channelSettings.PluginPlateAnaliseEnabled;
            PluginBarrierControlEnabled = channelSettings.PluginBarrierControlEnabled;
            PluginBarrierManualControlEnabled = channelSettings.PluginBarrierManualControlEnabled;
            PluginBarrierAutomaticControlEnabled = channelSettings.PluginBarrierAutomaticControlEnabled;
            IsBarrierSupportAutoClose = channelSettings.IsBarrierSupportAutoClose; 
            PluginBarrierAutomaticCloseTimeDely = channelSettings.PluginBarrierAutomaticCloseTimeDely;

            DynamicDurationWithoutAccess = channelSettings.DynamicDurationWithoutAccess;
            DynamicOutputTimeout = channelSettings.DynamicOutputTimeout;
            TimeSecNotRecognizeSamePlate = channelSettings.TimeSecNotRecognizeSamePlate;
            DynamicOutputFrameCount = channelSettings.DynamicOutputFrameCount;         

            PluginUseDirection = channelSettings.PluginUseDirection;
            PluginMotionDirection = channelSettings.PluginMotionDirection;

            PluginUseAutoSave = channelSettings.PluginUseAutoSave;
            AutoSaveFullPath = channelSettings.AutoSaveFullPath;
            AutoSaveMaxFolderSize = channelSettings.AutoSaveMaxFolderSize;

            ModuleEnableFastMode = channelSettings.ModuleEnableFastMode;
            ModuleEnableDebugLog = channelSettings.ModuleEnableDebugLog;            
            ModuleEnableAutoScale = channelSettings.ModuleEnableAutoScale;
            ModuleEnableMotionDetector = channelSettings.ModuleEnableMotionDetector;
            PlateStarMax = channelSettings.PlateStarMax;
            PlateProbabilityMin = channelSettings.PlateProbabilityMin;
            PlateMinSize = channelSettings.PlateMinSize;
            PlateMaxSize = channelSettings.PlateMaxSize;
            if (channelSettings.FrameAnalisedZones != null) { FrameAnalisedZones = new List<Rect>(channelSettings.FrameAnalisedZones); }
            DynamicComparableSymbolsMin = channelSettings.DynamicComparableSymbolsMin;
            PlateScaleFactorWidth = channelSettings.PlateScaleFactorWidth;
            PlateScaleFactorHeight = channelSettings.PlateScaleFactorHeight;
            PlatePixSizeMax = channelSettings.PlatePixSizeMax;
            PlatePixSizeMin = channelSettings.PlatePixSizeMin;
            if (channelSettings.AutoVPRSCountries != null) { AutoVPRSCountries = new List<AutoVPRSCountry>(channelSettings.AutoVPRSCountries);  }
            if (channelSettings.AvailableFeatures != null) { AvailableFeatures = new List<int>(channelSettings.AvailableFeatures); }
            UseConfCountrySettings = channelSettings.UseConfCountrySettings;
            SettingsAssigned = channelSettings.SettingsAssigned;
            RequiredSettingAssigned = channelSettings.RequiredSettingAssigned;
            MissedRequiredSettings = channelSettings.MissedRequiredSettings;
            ImageThreshold = channelSettings.ImageThreshold;

            UseDnnDetector = channelSettings.UseDnnDetector;
            // Copied through the field so the exact method is kept; copying through UseDnnAnalyser
            // would collapse it to Dnn or Default.
            _analyseMethod = channelSettings._analyseMethod;

            UsePreciseAnalysis = channelSettings.UsePreciseAnalysis;
            UseExtraAngleAnalysis = channelSettings.UseExtraAngleAnalysis;
            UseExtraRangesAnalysis = channelSettings.UseExtraRangesAnalysis;
            DbId = channelSettings.DbId;
        }

        #region Helpers
        /// <summary>
        /// Starts from the parameterless constructor, so every value not listed here comes from
        /// there. It turns auto-scale off, sets PlateStarMax to 2 and PlateProbabilityMin to 25,
        /// and puts the marker constants in the size range. Both assignment flags become false,
        /// marking the instance as not chosen by the user.
        /// </summary>
        public static ChannelSettings Default()
        {
            return new ChannelSettings()
            {
                ModuleEnableAutoScale = false,
                ModuleEnableMotionDetector = false,
                PlateStarMax = 2,
                PlateProbabilityMin = 25,
                PlateMinSize = DefaultMinWidth,
                PlateMaxSize = DefaultMaxWidth,

                SettingsAssigned = false,
                RequiredSettingAssigned = false,
                 
                _analyseMethod = PlateAnalyseMethod.Default,
                _dbId = string.Empty
            };
        }

        /// <summary>
        /// True when w lies outside the open range (0, 1) or equals the DefaultMinWidth marker.
        /// Examples: 0.0, 1.0 and DefaultMinWidth give true, while 0.1 gives false.
        /// </summary>
        public static bool MinWidthMissed(double w)
        {
            // заодно проверим на неверные значения - что бы отсеять старые настройки
            return w <= 0.0 || w >= 1.0 || w == DefaultMinWidth;
        }
        
        /// <summary>
        /// Same test as MinWidthMissed but against DefaultMaxWidth: 0.3 gives false, while
        /// DefaultMaxWidth or 1.5 give true.
        /// </summary>
        public static bool MaxWidthMissed(double w)
        {
            // аналогично выше (см. комментарий)
            // MinWidthMissed
            return w <= 0.0 || w >= 1.0 || w==DefaultMaxWidth;
        }

        #endregion

        #region Deserialization fixes
        /// <summary>
        /// Runs after the formatter has filled the fields. The constructor does not run then, so
        /// fields absent from the stream keep their type defaults and are repaired here. A null
        /// country list becomes empty, PlateStarMax is capped at 10 (15 becomes 10), a zero
        /// threshold becomes 40 and a null DbId becomes empty. The assignment flags are forced true
        /// and the missing-settings text is cleared, so any loaded settings count as user-assigned
        /// whatever was saved.
        /// </summary>
        [OnDeserialized]
        void OnDeserializedMethod(StreamingContext context)
        {
            if (AutoVPRSCountries == null)
                AutoVPRSCountries = new List<AutoVPRSCountry>();

            if (PlateStarMax > 10)
                PlateStarMax = 10;

            if (_imageThreshold == 0)
                _imageThreshold = 40;

            settingsAssigned = true;
            requiredSettingAssigned = true;
            missedRequiredSettings = string.Empty;
            if (_dbId == null)
                _dbId = string.Empty;
        }
        #endregion
    }
}
