namespace Gardalor.Archiving
{
    /// <summary>The type of a column of an archive event table (FirebirdTable maps each to its SQL type).</summary>
    public enum ArchiveDbDataType
    {
        Bool,
        Int,
        Int64,
        Double,
        DateTime,
        String,
        Guid,
        ByteArray,
        SubString
    }
}
