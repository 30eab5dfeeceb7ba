using System;

/// <summary>
/// Disposable writer for data records.
/// </summary>
internal interface IDataWriter : IDisposable
{
    void WriteRecord(DataRecord record);
}
