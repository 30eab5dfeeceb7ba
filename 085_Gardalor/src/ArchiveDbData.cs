using System;
using System.Collections.Generic;

/// <summary>
/// A row of an archive event table: the table's name, the id of the event type it holds, the channel (source) it
/// belongs to and its columns by position (0, 1, ...), each with the current row's value.
/// </summary>
public class ArchiveDbData
{
    protected readonly Dictionary<int, ArchiveEventRecord> _cols = new Dictionary<int, ArchiveEventRecord>();
    protected Guid _channelId;
    private readonly Guid _valType;
    private readonly string _tableName;

    public ArchiveDbData(Guid valType, string tableName)
    {
        _valType = valType;
        _tableName = tableName;
    }

    public Guid DataSource
    {
        get { return _channelId; }
        set { _channelId = value; }
    }

    /// <summary>The archive drive (its event database) the row is saved to; set by ArchiveQueryService.SaveEvent.</summary>
    public Guid LogicDriveId { get; set; }

    /// <summary>How the row's event type is kept (its description's SaveMode): which tables SaveEvent writes it to.</summary>
    public Gardalor.RealTimeFrameProviding.EventSaveMode SaveMode { get; set; }

    public Guid GetEventTypeId()
    {
        return _valType;
    }

    /// <summary>
    /// The archive database the row is saved to: its archive drive (LogicDriveId), by which the saver groups rows.
    /// </summary>
    public Guid ArchiveId
    {
        get { return LogicDriveId; }
    }

    public Guid GetValType()
    {
        return _valType;
    }

    public string GetTableName()
    {
        return _tableName;
    }

    public void AddField(int index, ArchiveEventRecord field)
    {
        _cols[index] = field;
    }

    public int GetColumnsCount()
    {
        return _cols.Count;
    }

    public int GetFieldCount()
    {
        return _cols.Count;
    }

    public ArchiveEventRecord GetArchiveFieldInfo(int index)
    {
        return _cols[index];
    }

    public string GetColumnName(int index)
    {
        return _cols[index].name;
    }

    public object GetColumnValue(int index)
    {
        return _cols[index].value;
    }
}
