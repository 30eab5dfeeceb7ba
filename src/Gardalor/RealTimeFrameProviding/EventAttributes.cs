using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// How an event type is kept: flags that may be combined (for example ScenariesEnable | DataStorage).
    /// </summary>
    [Flags]
    public enum EventSaveMode
    {
        None = 0,
        Never = None,
        NeverSave = None,
        NoSave = None,
        Forbidden = None,
        Empty = None,
        Default = 1 << 0,
        Save = 1 << 1,
        Saveable = Save,
        Saved = Save,
        Store = Save,
        Yes = Save,
        Always = 1 << 2,
        AlwaysSave = Always,
        UnconditionallyAsEvent = 1 << 3,
        KeepForever = 1 << 4,
        ScenariesEnable = 1 << 5,
        DataStorage = 1 << 6,
        Date = 1 << 7,
        Camera = 1 << 8,
        Index = 1 << 9,
        Media = 1 << 10,
        FramesAndPreview = 1 << 11,
        AutocreatedAlert = 1 << 12,
        AutodetectedOnly = 1 << 13,
        ByChanged = 1 << 14,
        ByEventTime = 1 << 15,
        ByNumber = 1 << 16,
        ByNumberAndEventTime = ByNumber | ByEventTime,
        ByTimer = 1 << 17,
        ByVideoMotion = 1 << 18,
        CommonLogOnly = 1 << 19,
        EventLogOnly = 1 << 20,
        CommonAndEventLog = CommonLogOnly | EventLogOnly,
        DebugBuildOnly = 1 << 21,
        EmptyCreateAlarm = 1 << 22,
        EventOrAlarm = 1 << 23,
        Immediately = 1 << 24,
        Inherited = 1 << 25,
        Noise = 1 << 26,
        OnGeneration = 1 << 27,
        OnlyContinuousSaving = 1 << 28,
        OnlyDescribed = 1 << 29,
        Primary = 1 << 30,
        PrimaryCreateAlarm = Primary | EmptyCreateAlarm,
        RawEvent = Save | Default,
        SaveAndIndexate = Save | Index,
        SaveMetadata = Save | DataStorage,
        SaveWithScenario = Save | ScenariesEnable,
        SavingAndStateDependsOnPluginSettings = Save | Inherited,
        SelectedCategoriesOnly = CommonLogOnly | Inherited,
        SnapshotMarker = Save | Media,
        SpecialList = EventLogOnly | Inherited,
        StoreAndConsider = Save | ScenariesEnable | DataStorage,
        Both = Save | ScenariesEnable,
        All = Save | ScenariesEnable | DataStorage | Media,
        Structured = DataStorage | Index,
        Temporary = Save | Noise,
        ToSqlDatabaseWithSpecifiedTableName = DataStorage | Inherited,
        UnifiedLog = CommonLogOnly | EventLogOnly | Save,
        UnifedLogOnly = UnifiedLog,
        UnifedLogAndSelectedCategories = UnifiedLog | Inherited,
        UseDefaultSaving = Default,
        ViaEventSaver = Save | Default | Inherited,
    }

    /// <summary>
    /// How often an event type is raised (a hint for keeping and showing it).
    /// </summary>
    public enum EventGenerationFrequency
    {
        NotPeriodically,
        Infrequent,
        Rare,
        VeryLow,
        Low,
        LowFrequency,
        Normal,
        Medium,
        Middle,
        Regular,
        Period,
        High,
        FewTimesPerSecond,
        OncePerFrame,
        OncePerCameraFrame,
        OnChannelSecond,
        OnChannelMinute,
        PerHour,
        PerDay,
        Changing,
        GenerateOnChange,
        PerChange,
        EventBased,
        Instantaneous,
        Infinite,
    }

    /// <summary>The event type is kept: how, under which category, how often raised.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventSaveableAttribute : Attribute
    {
        public EventSaveableAttribute(EventSaveMode mode, string category,
            EventGenerationFrequency frequency = EventGenerationFrequency.NotPeriodically)
        {
            Mode = mode;
            Category = category;
            Frequency = frequency;
        }

        public EventSaveMode Mode { get; }

        public string Category { get; }

        public EventGenerationFrequency Frequency { get; }
    }

    /// <summary>Localization key of the event type's name.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventLocalizedNameAttribute : Attribute
    {
        public EventLocalizedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Place of the event type in the event tree: the localization keys of its branches, root first.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventTreePathAttribute : Attribute
    {
        public EventTreePathAttribute(params string[] path)
        {
            Paths = path ?? new string[0];
        }

        public string[] Paths { get; private set; }

        /// <summary>A path of one branch.</summary>
        public string Path
        {
            get { return Paths.Length > 0 ? Paths[0] : null; }
            set { Paths = new[] { value }; }
        }
    }

    /// <summary>The event type is offered through the HTTP API.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventIsUsedInHttpApiAttribute : Attribute
    {
    }

    /// <summary>The event type is not offered to scenarios.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventNotUseInScenariosAttribute : Attribute
    {
    }

    /// <summary>The field is kept with the event and offered to scenarios, at the given place.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventFieldSaveableOrScenariesUsableAttribute : Attribute
    {
        public EventFieldSaveableOrScenariesUsableAttribute(int scenariePropertyIndex, bool isSaveable = true,
            bool hasClippingException = false, bool alwaysSaveEvent = false)
        {
            ScenariePropertyIndex = scenariePropertyIndex;
            IsSaveable = isSaveable;
            HasClippingException = hasClippingException;
            AlwaysSaveEvent = alwaysSaveEvent;
            IsConversionAvailable = true;
        }

        public EventFieldSaveableOrScenariesUsableAttribute(int index, bool isConversionAvailable)
        {
            ScenariePropertyIndex = index;
            IsSaveable = true;
            IsConversionAvailable = isConversionAvailable;
        }

        public int ScenariePropertyIndex { get; }

        public bool IsSaveable { get; }

        public bool HasClippingException { get; }

        public bool AlwaysSaveEvent { get; }

        public bool IsConversionAvailable { get; }
    }

    /// <summary>A saved event may lack the field (it is read as its default).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventFieldIsOptionalForReadingAttribute : Attribute
    {
    }

    /// <summary>The event's property is offered through the HTTP API, under its own name or the given one.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EventPropertyIsUsedInHttpApiAttribute : Attribute
    {
        public EventPropertyIsUsedInHttpApiAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The field is offered through the HTTP API, under its own name or the given one.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventFieldIsUsedInHttpApiAttribute : Attribute
    {
        public EventFieldIsUsedInHttpApiAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The event type is sent to the ONVIF server's subscribers, under the given topics.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventIsUsedInOnvifAttribute : Attribute
    {
        public EventIsUsedInOnvifAttribute(params string[] topics)
        {
            Topics = topics;
        }

        public string[] Topics { get; }
    }

    /// <summary>The field is sent in the event's ONVIF notification (a SimpleItem of its Data).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventFieldIsUsedInOnvifAttribute : Attribute
    {
    }

    /// <summary>The field names the event's source in its ONVIF notification, in place of the channel.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventFieldIsUsedAsOnvifSourceAttribute : Attribute
    {
    }

    /// <summary>Localization key of the field's name.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventFieldLocalizedNameAttribute : Attribute
    {
        public EventFieldLocalizedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>An int field that holds a value of the given enum type.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventEnumDescriptionForIntField : Attribute
    {
        public EventEnumDescriptionForIntField(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; }
    }

    /// <summary>
    /// How an archive server passes on the event type when another server's analytics raise it: as an event of its
    /// own, and back to the analyst that raised it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DistributeEventOnArchiveServerAttribute : Attribute
    {
        public DistributeEventOnArchiveServerAttribute(bool distributeAsEvent = true, bool sendToInitiator = false)
        {
            DistributeAsEvent = distributeAsEvent;
            SendToInitiator = sendToInitiator;
        }

        public bool DistributeAsEvent { get; }

        public bool SendToInitiator { get; }
    }

    /// <summary>The id of the plug-in (its analyst or event processor) that raises the event type.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class EventSourceAttribute : Attribute
    {
        public EventSourceAttribute(string sourceId)
        {
            SourceId = new Guid(sourceId);
        }

        public Guid SourceId { get; }
    }

    /// <summary>The event type is an alarm unless configured otherwise.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventGeneratesAlarmByDefaultAttribute : Attribute
    {
    }
}
