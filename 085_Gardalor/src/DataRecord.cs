/// <summary>
/// One record an IDataWriter writes; written from its callers, which name it only.
/// </summary>
internal class DataRecord
{
}
