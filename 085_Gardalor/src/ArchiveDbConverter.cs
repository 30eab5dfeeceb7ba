using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Turns an archive event (CoreEvent) into the row of its event table and back. Every row starts with the columns
/// all event tables share (0 time, 1 channel, 2 comment, 3 category: the ALARM column the track search procedure
/// reads too), then those only the unified log keeps
/// (4 initiator type, 5 initiator, 6 event name, 7 event type), then the fields the event type marks saveable
/// (EventFieldSaveableOrScenariesUsable), in their index order, kept in the type's own table only.
/// </summary>
public static class ArchiveDbConverter
{
    private const EventSaveOptions Both = EventSaveOptions.SpecialLog | EventSaveOptions.UnifiedLog;

    /// <summary>The empty row of the event type's tables (columns without values).</summary>
    public static ArchiveDbData CompileDefault(EventDescription description)
    {
        var data = new ArchiveDbData(description.GUID, description.DatabaseName) { SaveMode = description.SaveMode };
        var index = 0;
        data.AddField(index++, Column("TIMESTMP", ArchiveDbDataType.DateTime, Both, true));
        data.AddField(index++, Column("SRCID", ArchiveDbDataType.Guid, Both, true));
        data.AddField(index++, Column("COMMENT", ArchiveDbDataType.String, Both, false));
        data.AddField(index++, Column("ALARM", ArchiveDbDataType.Int, Both, false));
        data.AddField(index++, Column("INITIATORTYPE", ArchiveDbDataType.Int, EventSaveOptions.UnifiedLog, false));
        data.AddField(index++, Column("INITIATORID", ArchiveDbDataType.Guid, EventSaveOptions.UnifiedLog, false));
        data.AddField(index++, Column("EVENTNAME", ArchiveDbDataType.String, EventSaveOptions.UnifiedLog, false));
        data.AddField(index++, Column("EVENTTYPEID", ArchiveDbDataType.Guid, EventSaveOptions.UnifiedLog, true));
        foreach (var member in SaveableMembers(description.EventType))
        {
            var column = Column(ColumnName(member), DbType(MemberType(member)).Value, EventSaveOptions.SpecialLog, false);
            column.IsOptional = true;
            data.AddField(index++, column);
        }
        return data;
    }

    /// <summary>The row of an event, with its values; null for an event type the catalog does not describe.</summary>
    public static ArchiveDbData TryConvertToArchiveDbData(CoreEvent coreEvent)
    {
        EventDescription description;
        if (coreEvent == null || coreEvent.RawEvent == null
            || !EventCatalog.GetInstance().EventDescriptions.TryGetValue(coreEvent.RawEvent.GetType().GUID, out description))
            return null;

        var data = CompileDefault(description);
        data.DataSource = coreEvent.ChannelId;
        RawEvent raw = coreEvent.RawEvent;
        var unified = raw as UnifiedLogEvent;
        var values = new List<object>
        {
            raw.EventTime, coreEvent.ChannelId, raw.Comment, (int)coreEvent.EventCategory,
            unified != null ? unified.InitiatorType : 0,
            unified != null ? unified.InitiatorId : Guid.Empty,
            unified != null ? unified.EventName : description.GUIName,
            unified != null ? unified.EventTypeId : description.GUID,
        };
        values.AddRange(SaveableMembers(description.EventType).Select(m => Read(m, raw)));
        for (var i = 0; i < values.Count; i++)
            data.GetArchiveFieldInfo(i).value = values[i];
        return data;
    }

    /// <summary>
    /// The event a row read from the type's table holds. Read by name, so that a row of a table compiled without
    /// some columns (the unified log, or a special table without its optional fields) gives those fields their
    /// defaults.
    /// </summary>
    public static CoreEvent DecompileToEvent(EventDescription description, ArchiveDbData row, bool withOptionalFields)
    {
        var byName = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < row.GetFieldCount(); i++)
            byName[row.GetColumnName(i)] = row.GetColumnValue(i);

        var raw = (RawEvent)FormatterServices.GetUninitializedObject(description.EventType);
        object value;
        raw.EventTime = byName.TryGetValue("TIMESTMP", out value) && value is DateTime ? (DateTime)value : DateTime.MinValue;
        raw.Comment = byName.TryGetValue("COMMENT", out value) ? value as string : null;
        var unified = raw as UnifiedLogEvent;
        if (unified != null)
        {
            unified.InitiatorType = byName.TryGetValue("INITIATORTYPE", out value) && value is int ? (int)value : 0;
            unified.InitiatorId = byName.TryGetValue("INITIATORID", out value) && value is Guid ? (Guid)value : Guid.Empty;
            unified.EventName = byName.TryGetValue("EVENTNAME", out value) ? value as string : null;
            unified.EventTypeId = byName.TryGetValue("EVENTTYPEID", out value) && value is Guid ? (Guid)value : Guid.Empty;
        }
        if (withOptionalFields)
        {
            foreach (var member in SaveableMembers(description.EventType))
                if (byName.TryGetValue(ColumnName(member), out value))
                    Write(member, raw, value);
        }

        var channel = byName.TryGetValue("SRCID", out value) && value is Guid ? (Guid)value : CoreEvent.SystemEventId;
        var category = byName.TryGetValue("ALARM", out value) && value is int ? (EventCategories)(int)value : EventCategories.None;
        return CoreEvent.CreateChannelEvent(channel, raw, null, category);
    }

    private static ArchiveEventRecord Column(string name, ArchiveDbDataType type, EventSaveOptions option, bool indexed)
    {
        return new ArchiveEventRecord { name = name, type = type, indexed = indexed, EventSaveOption = option };
    }

    /// <summary>The fields and properties the type marks (EventFieldSaveableOrScenariesUsable) whose type a column can hold, by their index.</summary>
    private static IEnumerable<MemberInfo> SaveableMembers(Type eventType)
    {
        // Non-public fields too: 108's FaceDetectedNotifyEvent keeps its names in private char[] fields at places 2-6,
        // and the callers' column numbers are the places (FindSpecialEvents adds the 4 shared columns).
        return eventType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(m => m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).CanRead && ((PropertyInfo)m).CanWrite))
            .Select(m => new { Member = m, Attribute = m.GetCustomAttribute<EventFieldSaveableOrScenariesUsableAttribute>() })
            .Where(x => x.Attribute != null && DbType(MemberType(x.Member)).HasValue)
            .OrderBy(x => x.Attribute.ScenariePropertyIndex)
            .Select(x => x.Member);
    }

    /// <summary>The member's name in capitals, cut to the 31 characters a Firebird 3 column name may have.</summary>
    private static string ColumnName(MemberInfo member)
    {
        string name = member.Name.ToUpperInvariant();
        return name.Length > 31 ? name.Substring(0, 31) : name;
    }

    private static Type MemberType(MemberInfo member)
    {
        return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
    }

    internal static ArchiveDbDataType? DbType(Type type)
    {
        if (type == typeof(bool)) return ArchiveDbDataType.Bool;
        if (type == typeof(int) || type.IsEnum) return ArchiveDbDataType.Int;
        if (type == typeof(long)) return ArchiveDbDataType.Int64;
        if (type == typeof(double) || type == typeof(float)) return ArchiveDbDataType.Double;
        if (type == typeof(DateTime)) return ArchiveDbDataType.DateTime;
        if (type == typeof(string)) return ArchiveDbDataType.String;
        if (type == typeof(Guid)) return ArchiveDbDataType.Guid;
        if (type == typeof(byte[])) return ArchiveDbDataType.ByteArray;
        if (type == typeof(char[])) return ArchiveDbDataType.SubString;
        return null;
    }

    private static object Read(MemberInfo member, object target)
    {
        object value = member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target);
        if (value is Enum) return Convert.ToInt32(value);
        if (value is float) return (double)(float)value;
        return value;
    }

    private static void Write(MemberInfo member, object target, object value)
    {
        Type type = MemberType(member);
        if (value != null && type.IsEnum) value = Enum.ToObject(type, value);
        else if (value is double && type == typeof(float)) value = (float)(double)value;
        else if (value is int && type == typeof(bool)) value = (int)value != 0;
        else if (value is string && type == typeof(char[])) value = ((string)value).ToCharArray();
        if (member is FieldInfo) ((FieldInfo)member).SetValue(target, value);
        else ((PropertyInfo)member).SetValue(target, value);
    }
}
