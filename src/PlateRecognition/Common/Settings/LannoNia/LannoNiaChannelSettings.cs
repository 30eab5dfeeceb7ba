/*
 * Holds per-channel recognition settings on top of the ChannelSettings base: the recognition area,
 * plate size bounds, decision frame counts, suppression flags, and the chosen countries with their
 * plate templates. The parameterless constructor fills in defaults. The copy constructor copies
 * every field of this class and many base members from another instance. The individual width and
 * height setters clamp each minimum against its maximum and each maximum against its minimum. The
 * Size properties write both fields directly and skip that clamping. Base lists are copied into
 * new lists, while CheckedCountries is shared by reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using AutoVPRSPlugin;

namespace PlateRecognition.Common.Settings.LannoNia
{
    /// <summary>
    /// Channel settings for the LannoNia engine; the Lower and Upper fields hold the limits a UI
    /// can offer for the matching values, and they are not enforced by the setters.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class LannoNiaChannelSettings : ChannelSettings
    {
        /// <summary>
        /// The default is a Rect at the origin with width and height 1.
        /// </summary>
        private Rect _recognitionArea;
        private double _minPlateWidth;
        private double _minPlateHeight;
        private double _maxPlateWidth;
        private double _maxPlateHeight;
        private bool _isMotionDetectorEnabled;
        private bool _isSupressIdenticalDecisionOfLastPlate;
        private bool _isSupressIdenticalDecisionOfFirstPlate;
        private int _supressIdenticalDecisionTimeS;
        private int _minDecisionFrames;
        private int _unrecognizedSymbolsMaxCount;
        private bool _isEntranceDecisionSupressed;
        private bool _isExitDecisionSupressed;
        private bool _isUndefinedDirectionDecisionSupressed;
        /// <summary>
        /// OptionalField lets data serialized without this field still deserialize. The field then
        /// stays null, because binary deserialization of a Serializable class does not run its
        /// constructors.
        /// </summary>
        [OptionalField] private Dictionary<string, List<string>> _checkedCountries;
        private int _minDecisionFramesLower;
        private int _minDecisionFramesUpper;
        private int _unrecognizedSymbolsMaxCountLower;
        private int _unrecognizedSymbolsMaxCountUpper;
        private int _supressIdenticalDecisionTimeSLower;
        private int _supressIdenticalDecisionTimeSUpper;
        private bool _makeUnrecogDecisionByMotion;
        private int _minUnrecogDecisionFrames;
        private int _minUnrecogDecisionFramesLower;
        private int _minUnrecogDecisionFramesUpper;

        public Rect RecognitionArea
        {
            get => _recognitionArea;
            set => _recognitionArea = value;
        }

        public double MinPlateWidth
        {
            get => _minPlateWidth;
            // Clamps down to the current maximum: with MaxPlateWidth at 0.18, setting 0.25 stores
            // 0.18. Because the clamp reads the other bound, order matters. To raise both bounds,
            // for example to 0.2 and 0.3, set the maximum first; otherwise the minimum is cut to
            // 0.18.
            set => _minPlateWidth = value > MaxPlateWidth ? MaxPlateWidth : value;
        }

        public double MinPlateHeight
        {
            get => _minPlateHeight;
            // Same clamp for height: with MaxPlateHeight at 0.04, setting 0.05 stores 0.04.
            set => _minPlateHeight = value > MaxPlateHeight ? MaxPlateHeight : value;
        }

        public double MaxPlateWidth
        {
            get => _maxPlateWidth;
            // Clamps up to the current minimum: with MinPlateWidth at 0.09, setting 0.05 stores
            // 0.09. To lower both bounds, for example to 0.01 and 0.05, set the minimum first.
            set => _maxPlateWidth = value < MinPlateWidth ? MinPlateWidth : value;
        }

        public double MaxPlateHeight
        {
            get => _maxPlateHeight;
            // Same clamp for height: with MinPlateHeight at 0.02, setting 0.01 stores 0.02.
            set => _maxPlateHeight = value < MinPlateHeight ? MinPlateHeight : value;
        }

        public Size MinPlateSize
        {
            get => new Size(_minPlateWidth, _minPlateHeight);
            // Writes both fields with no clamping, so callers must keep the minimum at or below
            // the maximum themselves.
            set
            {
                _minPlateWidth = value.Width;
                _minPlateHeight = value.Height;
            }
        }

        public Size MaxPlateSize
        {
            get => new Size(_maxPlateWidth, _maxPlateHeight);
            // Same direct write as MinPlateSize, with no check against the current minimum.
            set
            {
                _maxPlateWidth = value.Width;
                _maxPlateHeight = value.Height;
            }
        }

        public bool IsMotionDetectorEnabled
        {
            get => _isMotionDetectorEnabled;
            set => _isMotionDetectorEnabled = value;
        }

        public bool IsSupressIdenticalDecisionOfLastPlate
        {
            get => _isSupressIdenticalDecisionOfLastPlate;
            set => _isSupressIdenticalDecisionOfLastPlate = value;
        }

        public bool IsSupressIdenticalDecisionOfFirstPlate
        {
            get => _isSupressIdenticalDecisionOfFirstPlate;
            set => _isSupressIdenticalDecisionOfFirstPlate = value;
        }

        public int SupressIdenticalDecisionTimeS
        {
            get => _supressIdenticalDecisionTimeS;
            set => _supressIdenticalDecisionTimeS = value;
        }

        public int MinDecisionFrames
        {
            get => _minDecisionFrames;
            set => _minDecisionFrames = value;
        }

        public int UnrecognizedSymbolsMaxCount
        {
            get => _unrecognizedSymbolsMaxCount;
            set => _unrecognizedSymbolsMaxCount = value;
        }

        public bool IsEntranceDecisionSupressed
        {
            get => _isEntranceDecisionSupressed;
            set => _isEntranceDecisionSupressed = value;
        }

        public bool IsExitDecisionSupressed
        {
            get => _isExitDecisionSupressed;
            set => _isExitDecisionSupressed = value;
        }

        public bool IsUndefinedDirectionDecisionSupressed
        {
            get => _isUndefinedDirectionDecisionSupressed;
            set => _isUndefinedDirectionDecisionSupressed = value;
        }

        public int MinDecisionFramesLower
        {
            get => _minDecisionFramesLower;
            set => _minDecisionFramesLower = value;
        }

        public int MinDecisionFramesUpper
        {
            get => _minDecisionFramesUpper;
            set => _minDecisionFramesUpper = value;
        }

        public int UnrecognizedSymbolsMaxCountLower
        {
            get => _unrecognizedSymbolsMaxCountLower;
            set => _unrecognizedSymbolsMaxCountLower = value;
        }

        public int UnrecognizedSymbolsMaxCountUpper
        {
            get => _unrecognizedSymbolsMaxCountUpper;
            set => _unrecognizedSymbolsMaxCountUpper = value;
        }

        public int SupressIdenticalDecisionTimeSLower
        {
            get => _supressIdenticalDecisionTimeSLower;
            set => _supressIdenticalDecisionTimeSLower = value;
        }

        public int SupressIdenticalDecisionTimeSUpper
        {
            get => _supressIdenticalDecisionTimeSUpper;
            set => _supressIdenticalDecisionTimeSUpper = value;
        }
        public bool MakeUnrecogDecisionByMotion
        {
            get => _makeUnrecogDecisionByMotion;
            set => _makeUnrecogDecisionByMotion = value;
        }

        public int MinUnrecogDecisionFrames
        {
            get => _minUnrecogDecisionFrames;
            set => _minUnrecogDecisionFrames = value;
        }

        public int MinUnrecogDecisionFramesLower
        {
            get => _minUnrecogDecisionFramesLower;
            set => _minUnrecogDecisionFramesLower = value;
        }

        public int MinUnrecogDecisionFramesUpper
        {
            get => _minUnrecogDecisionFramesUpper;
            set => _minUnrecogDecisionFramesUpper = value;
        }

        /// <summary>
        /// Выбранные страны и шаблоны к ним (циферно буквенное распознавание).
        /// <code>{ "страна" => [шаблоны] }</code><br/><br/>
        /// { "uz" => { "UZ_N01_01a123bc", "UZ_N01_01a12b23", ...}, ...}  // ключом словаря является страна, а каждой стране соответствует список буквенно-числовых шаблонов.
        /// </summary>
        public Dictionary<string, List<string>> CheckedCountries
        {
            // Returns the stored dictionary itself, so a caller that edits it changes this
            // instance's selection.
            get => _checkedCountries;
            // Stores the reference as given, and null is accepted.
            set => _checkedCountries = value;
        }

        public LannoNiaChannelSettings()
        {
            _recognitionArea = new Rect(new Size(1, 1));
            // Set through the Size properties because the maximum is still zero here. The clamping
            // setter would turn a minimum width of 0.09 into 0, since 0.09 is greater than the
            // zero maximum.
            MinPlateSize = new Size(0.09, 0.02);
            MaxPlateSize = new Size(0.18, 0.04);
            _isMotionDetectorEnabled = false;
            // Each default threshold lies inside the Lower and Upper defaults set below: 3 in 0 to
            // 100, 2 in 0 to 10, and 30 in 0 to 300.
            _minDecisionFrames = 3;
            _unrecognizedSymbolsMaxCount = 2;
            _supressIdenticalDecisionTimeS = 30;
            _isSupressIdenticalDecisionOfFirstPlate = false;
            // By default only the last-plate identical-decision suppression is on. The first-plate
            // suppression and all three direction suppressions are off.
            _isSupressIdenticalDecisionOfLastPlate = true;
            _isEntranceDecisionSupressed = false;
            _isExitDecisionSupressed = false;
            _isUndefinedDirectionDecisionSupressed = false;
            _minDecisionFramesLower = 0;
            _minDecisionFramesUpper = 100;
            _unrecognizedSymbolsMaxCountLower = 0;
            _unrecognizedSymbolsMaxCountUpper = 10;
            _supressIdenticalDecisionTimeSLower = 0;
            _supressIdenticalDecisionTimeSUpper = 300;
            _makeUnrecogDecisionByMotion = false;
            // The value 14 lies inside the 1 to 100 range set just after. Those two properties are
            // plain setters, so writing them here behaves like a direct field write.
            _minUnrecogDecisionFrames = 14;
            MinUnrecogDecisionFramesLower = 1;
            MinUnrecogDecisionFramesUpper = 100;
            // Each read of DefaultPlateTemplates builds a new dictionary, so every instance gets
            // its own default selection of three templates under the key ru.
            _checkedCountries = DefaultPlateTemplates;
        }

        /// <summary>
        /// A null argument fails on the first read. Values go through the public setters, so the
        /// order of assignment matters only where a setter clamps.
        /// </summary>
        public LannoNiaChannelSettings(LannoNiaChannelSettings channelSettings)
        {
            RecognitionArea = channelSettings.RecognitionArea;
            // Copied as whole sizes so the clamping width and height setters cannot alter the
            // source's bounds, whatever those bounds are.
            MinPlateSize = channelSettings.MinPlateSize;
            MaxPlateSize = channelSettings.MaxPlateSize;
            IsMotionDetectorEnabled = channelSettings.IsMotionDetectorEnabled;
            MinDecisionFrames = channelSettings.MinDecisionFrames;
            UnrecognizedSymbolsMaxCount = channelSettings.UnrecognizedSymbolsMaxCount;
            SupressIdenticalDecisionTimeS = channelSettings.SupressIdenticalDecisionTimeS;
            IsSupressIdenticalDecisionOfFirstPlate = channelSettings.IsSupressIdenticalDecisionOfFirstPlate;
            IsSupressIdenticalDecisionOfLastPlate = channelSettings.IsSupressIdenticalDecisionOfLastPlate;
            IsEntranceDecisionSupressed = channelSettings.IsEntranceDecisionSupressed;
            IsExitDecisionSupressed = channelSettings.IsExitDecisionSupressed;
            IsUndefinedDirectionDecisionSupressed = channelSettings.IsUndefinedDirectionDecisionSupressed;
            MinDecisionFramesLower = channelSettings.MinDecisionFramesLower;
            MinDecisionFramesUpper = channelSettings.MinDecisionFramesUpper;
            UnrecognizedSymbolsMaxCountLower = channelSettings.UnrecognizedSymbolsMaxCountLower;
            UnrecognizedSymbolsMaxCountUpper = channelSettings.UnrecognizedSymbolsMaxCountUpper;
            SupressIdenticalDecisionTimeSLower = channelSettings.SupressIdenticalDecisionTimeSLower;
            SupressIdenticalDecisionTimeSUpper = channelSettings.SupressIdenticalDecisionTimeSUpper;
            MakeUnrecogDecisionByMotion = channelSettings.MakeUnrecogDecisionByMotion;
            MinUnrecogDecisionFrames = channelSettings.MinUnrecogDecisionFrames;
            MinUnrecogDecisionFramesLower = channelSettings.MinUnrecogDecisionFramesLower;
            MinUnrecogDecisionFramesUpper = channelSettings.MinUnrecogDecisionFramesUpper;

            // Base members are copied one by one after the base parameterless constructor has run.
            // Any base member not listed here keeps the value that constructor gave it.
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
            PlateExtraAngleAnalise = channelSettings.PlateExtraAngleAnalise;
            ModuleEnableAutoScale = channelSettings.ModuleEnableAutoScale;
            ModuleEnableMotionDetector = channelSettings.ModuleEnableMotionDetector;

            PlateStarMax = channelSettings.PlateStarMax;
            PlateProbabilityMin = channelSettings.PlateProbabilityMin;
            PlateMinSize = channelSettings.PlateMinSize;
            PlateMaxSize = channelSettings.PlateMaxSize;

            // Zone, country and feature lists are copied into new lists, so items can be added to
            // or removed from the copy independently. A null source list leaves this instance's
            // value from the base constructor untouched.
            if (channelSettings.FrameAnalisedZones != null)
                FrameAnalisedZones = new List<Rect>(channelSettings.FrameAnalisedZones);

            DynamicComparableSymbolsMin = channelSettings.DynamicComparableSymbolsMin;

            PlateScaleFactorWidth = channelSettings.PlateScaleFactorWidth;
            PlateScaleFactorHeight = channelSettings.PlateScaleFactorHeight;
            PlatePixSizeMax = channelSettings.PlatePixSizeMax;
            PlatePixSizeMin = channelSettings.PlatePixSizeMin;

            if (channelSettings.AutoVPRSCountries != null)
                AutoVPRSCountries = new List<AutoVPRSCountry>(channelSettings.AutoVPRSCountries);

            if (channelSettings.AvailableFeatures != null)
                AvailableFeatures = new List<int>(channelSettings.AvailableFeatures);

            UseConfCountrySettings = channelSettings.UseConfCountrySettings;
            // Unlike the lists above, this shares the same dictionary, so edits to its template
            // lists through either instance show in both.
            CheckedCountries = channelSettings.CheckedCountries;

            DbId = channelSettings.DbId;
        }

        /// <summary>
        /// A computed property with no backing field, so it is not serialized, and each access
        /// returns a dictionary that no other caller holds.
        /// </summary>
        private Dictionary<string, List<string>> DefaultPlateTemplates =>
            new Dictionary<string, List<string>>()
            {
                { "ru", new List<string>()
                {
                   "RU_N01_a000aa00",
                   "RU_N02_a000aa100",
                   "RU_N03_a000aa700"
                } }};
    }
}
