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
        SubString,
        // The names the REST scenarios' value check (078 ArchiveValueTypeChecker) gives the types.
        BoolType = Bool,
        Int32Type = Int,
        Long64Type = Int64,
        DoubleType = Double,
        DateTimeType = DateTime,
        StringType = String,
        TransactionGuidType = Guid,
        ByteArrayType = ByteArray,
        /// <summary>The short text column (a string or char[] value), SubString.</summary>
        UnsupportedType = SubString
    }
}
