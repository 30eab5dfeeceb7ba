using Gardalor.Archiving;

/// <summary>One column of an archive event table: its name, type, whether it is indexed or left out of SELECTs, and
/// the value of the current row.</summary>
public class ArchiveEventRecord
{
    public string name;
    public ArchiveDbDataType type;
    public bool indexed;
    public bool skipInSelect;
    public object value;
    /// <summary>The tables the column is kept in (ArchiveTableCompiler keeps a column only in those).</summary>
    public EventSaveOptions EventSaveOption = EventSaveOptions.SpecialLog;
    /// <summary>A column a special table may be compiled without (when its reader does not need it).</summary>
    public bool IsOptional;
}
