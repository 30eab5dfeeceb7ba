/*
 * Builds FirebirdTable field layouts from an ArchiveDbData by keeping only the fields whose save
 * options include the requested log kind, and can copy a table's fields back into an
 * ArchiveDbData. For the unified log, the table takes the UnifiedLogEvent GUID and the database
 * name registered for it in EventCatalog. Otherwise it reuses the source's value type and table
 * name. Kept fields are renumbered from zero with no gaps.
 */
using Gardalor.MacroscopSDK;
using Gardalor.MacroscopSDK.Events;
using Gardalor.RealTimeFrameProviding;

public class ArchiveTableCompiler
{
    public static FirebirdTable CompileSpecialLogTable(ArchiveDbData archiveDbData, bool needOptionalFields = true)
    {
        // Passing false for needOptionalFields also drops fields marked IsOptional.
        return CompileForSpecialOrUnifiedLogTable(archiveDbData, EventSaveOptions.SpecialLog, needOptionalFields);
    }

    public static FirebirdTable CompileUnifiedLogTable(ArchiveDbData archiveDbData)
    {
        return CompileForSpecialOrUnifiedLogTable(archiveDbData, EventSaveOptions.UnifiedLog);
    }

    public static ArchiveDbData ToArchiveData(FirebirdTable evF)
    {
        var data = new ArchiveDbData(evF.GetValType(), evF.GetTableName());
        // j advances in step with i, so each field keeps its original index.
        var j = 0;
        for (var i = 0; i < evF.GetFieldCount(); i++)
        {
            data.AddField(j, evF.GetArchiveFieldInfo(i));
            j++;
        }

        return data;
    }

    private static FirebirdTable CompileForSpecialOrUnifiedLogTable(ArchiveDbData archiveDbData,
        EventSaveOptions eventSaveOption, bool needOptionalFields = true)
    {
        var eF = eventSaveOption.HasFlag(EventSaveOptions.UnifiedLog)
            ? new FirebirdTable(typeof(UnifiedLogEvent).GUID, archiveDbData.DataSource,
                EventCatalog.GetEngine().EventDescriptions[typeof(UnifiedLogEvent).GUID].DatabaseName)
            : new FirebirdTable(archiveDbData.GetValType(), archiveDbData.DataSource, archiveDbData.GetTableName());
        eF.LogicDriveId = archiveDbData.LogicDriveId;
        var currentIndex = 0;

        for (var i = 0; i < archiveDbData.GetFieldCount(); i++)
        {
            ArchiveEventRecord arc = archiveDbData.GetArchiveFieldInfo(i);
            // A field is kept only when its own flags include the requested option; other fields
            // are skipped.
            if (!arc.EventSaveOption.HasFlag(eventSaveOption))
            {
                continue;
            }

            if (!needOptionalFields && arc.IsOptional)
            {
                continue;
            }

            // currentIndex counts only kept fields. For example, if source fields 0, 1 and 2 are
            // kept, skipped and kept, they become 0 and 1.
            eF.AddField(currentIndex, arc);
            currentIndex++;
        }

        return eF;
    }
}
