using System;
using DataRecord = ReadParams; // what a read asks for: how many chunks, which way, key frames only, the skip

/// <summary>
/// Disposable writer for data records.
/// </summary>
internal partial interface IDataWriter : IDisposable
{
    void WriteRecord(DataRecord record);
}
