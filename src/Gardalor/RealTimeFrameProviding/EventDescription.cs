using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Localization;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// What the system knows of one event type (EventCatalog holds one for each): its id (the type's GUID), the name
    /// shown for it, its branches in the event tree and how it is kept, all read from the attributes on its class.
    /// </summary>
    public class EventDescription
    {
        public EventDescription(Type eventType)
        {
            if (eventType == null)
                throw new ArgumentNullException(nameof(eventType));

            EventType = eventType;
            GUID = eventType.GUID;

            var localizedName = eventType.GetCustomAttribute<EventLocalizedNameAttribute>(false);
            if (localizedName != null && !string.IsNullOrEmpty(localizedName.Name))
                GUIName = LocalizationManager.Instance != null ? LocalizationManager.Instance.Translate(localizedName.Name) : localizedName.Name;

            var treePath = eventType.GetCustomAttribute<EventTreePathAttribute>(false);
            SubClassNames = treePath != null ? treePath.Paths.ToList() : new List<string>();

            var saveable = eventType.GetCustomAttribute<EventSaveableAttribute>(false);
            SaveMode = saveable != null ? saveable.Mode : EventSaveMode.NoSave;
            DatabaseName = saveable != null ? saveable.Category : null;
            Frequency = saveable != null ? saveable.Frequency : EventGenerationFrequency.NotPeriodically;
        }

        private Dictionary<int, EventFieldDescription> _fieldsDescription;

        /// <summary>
        /// The fields of the type that scenarios test and the archive keeps (EventFieldSaveableOrScenariesUsable), by
        /// their index; read from the type when first asked for.
        /// </summary>
        public Dictionary<int, EventFieldDescription> FieldsDescription
        {
            get
            {
                if (_fieldsDescription != null)
                    return _fieldsDescription;
                var fields = new Dictionary<int, EventFieldDescription>();
                foreach (var member in EventType.GetMembers(BindingFlags.Public | BindingFlags.Instance))
                {
                    var usable = member.GetCustomAttribute<EventFieldSaveableOrScenariesUsableAttribute>();
                    var type = member is FieldInfo ? ((FieldInfo)member).FieldType : (member as PropertyInfo)?.PropertyType;
                    var dbType = type != null && usable != null ? ArchiveDbConverter.DbType(type) : null;
                    if (dbType.HasValue)
                        fields[usable.ScenariePropertyIndex] = new EventFieldDescription
                        {
                            Name = member.Name,
                            Type = dbType.Value,
                            EnumDescription = type.IsEnum ? type : null,
                            FieldInfo = member as FieldInfo
                        };
                }
                return _fieldsDescription = fields;
            }
        }

        public Type EventType { get; private set; }

        public Guid GUID { get; private set; }

        /// <summary>The translated name; null for a type that declares none.</summary>
        public string GUIName { get; private set; }

        /// <summary>The localization keys of the event tree's branches the type stands under, root first.</summary>
        public List<string> SubClassNames { get; private set; }

        public EventSaveMode SaveMode { get; private set; }

        /// <summary>The name of the archive table the type's events are kept in (EventSaveable's second argument).</summary>
        public string DatabaseName { get; private set; }

        /// <summary>How often the type is raised: picks the event database (FDB0/FDB1/FDB2/FDBMF) it is kept in.</summary>
        public EventGenerationFrequency Frequency { get; private set; }
    }

    /// <summary>One field of an event type: its name, its archive column's type and, for an enum field, the enum.</summary>
    public class EventFieldDescription
    {
        public string Name { get; set; }

        public Gardalor.Archiving.ArchiveDbDataType Type { get; set; }

        public Type EnumDescription { get; set; }

        /// <summary>The event type's field (null for a property).</summary>
        public FieldInfo FieldInfo { get; set; }
    }
}
