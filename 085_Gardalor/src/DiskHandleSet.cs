/*
 * Holds one disk's native handles in insertion order and reports a time that FileHandleInfo reads
 * from the first handle still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class DiskHandleSet
{
    private readonly List<IntPtr> _handles = new List<IntPtr>();

    public void AddHandle(FileHandleRecord handleRecord)
    {
        IntPtr handle = handleRecord.Handle;
        _handles.Add(handle);
    }

    public void RemoveHandle(FileHandleRecord handleRecord)
    {
        IntPtr handle = handleRecord.Handle;
        // List.Remove drops only the first matching entry, so a handle that was added twice stays
        // in the list once.
        _handles.Remove(handle);
    }

    /// <summary>
    /// Only _handles[0], the earliest-added handle not yet removed, is inspected. With no handles
    /// it returns false and oldestTime stays DateTime.MaxValue.
    /// </summary>
    public bool TryGetOldestTime(out DateTime oldestTime)
    {
        oldestTime = DateTime.MaxValue;

        if (_handles.Any())
        {
            FileHandleInfo info = FileHandleInfo._VPZn4F4hHsnm8QMhcACBKIz93Jg(_handles[0]);

            oldestTime = info._LICpbUwIK5QZv711VVwg4lDq1dg._2RoRhwajCcmCZQxBnPnWVUjHLCg._fW4zRkOLvTKoeri8Z5umlep7X0B;
            return true;
        }

        return false;
    }
}
