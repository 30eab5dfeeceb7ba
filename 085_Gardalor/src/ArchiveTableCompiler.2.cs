/*
 * Builds an ArchiveQuery from the ArchiveDbData entries whose event save option contains a
 * requested flag set, and converts a query back into ArchiveDbData. Both public compile methods
 * pass their flag to one shared private method, which also picks the target table.
 */
using Gardalor.Common;
using Gardalor.RealTimeFrameProviding;

public class ArchiveTableCompiler
{
    public static ArchiveQuery CompileForSpecialTable(ArchiveDbData archiveDbData)
    {
        return CompileForSpecialOrUnifiedLogTable(archiveDbData, EventSaveOptions.StorageInUnifiedLogAndSpecialLogOnly);
    }

    public static ArchiveQuery CompileForUnifiedLogTable(ArchiveDbData archiveDbData)
    {
        return CompileForSpecialOrUnifiedLogTable(archiveDbData, EventSaveOptions.StorageInUnifiedLogOnly);
    }

    private static ArchiveQuery CompileForSpecialOrUnifiedLogTable(ArchiveDbData archiveDbData, EventSaveOptions eventSaveOption)
    {
        // When the option contains the StorageInUnifiedLogOnly bits, the query targets the
        // UnifiedLogEvent table named in the plugin registry; otherwise it uses the data's own
        // instance id and table name.
        var readerTable = eventSaveOption.HasFlag(EventSaveOptions.StorageInUnifiedLogOnly) ?
            new ArchiveQuery(typeof(UnifiedLogEvent).GUID, archiveDbData.ConnectionString, EventRegistry.GetPluginManager().EventDescriptions[typeof(UnifiedLogEvent).GUID].DatabaseName) :
            new ArchiveQuery(archiveDbData.GetDatabaseInstanceId(), archiveDbData.ConnectionString, archiveDbData.GetTableName());
        // i counts only kept entries, so they are packed from index 0: if just entries 0 and 2
        // match, they land at 0 and 1.
        var i = 0;
        for (int n = 0; n < archiveDbData.Count; n++)
        {
            var table = archiveDbData[n];
            if (!table.EventSaveOption.HasFlag(eventSaveOption))
                continue;
            readerTable[i] = table;
            i++;
        }
        return readerTable;
    }

    public static ArchiveDbData ToArchiveData(ArchiveQuery archiveQuery)
    {
        // Only the instance id and table name carry over, not the connection string.
        var databaseSettings = new ArchiveDbData(archiveQuery.GetDatabaseInstanceId(), archiveQuery.GetTableName());
        var i = 0;
        for (int n = 0; n < archiveQuery.Count; n++)
        {
            var table = archiveQuery[n];
            databaseSettings[i] = table;
            i++;
        }
        return databaseSettings;
    }
}
