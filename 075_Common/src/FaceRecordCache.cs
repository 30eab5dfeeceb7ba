/*
 * Holds face records, groups and binary data in memory under one lock, and replaces all three when
 * a new database is set. Getters return copies of the lists. Edits build a changed copy and then
 * swap it in, so lists handed out earlier do not see later edits. When a database is set, records
 * beyond MaxRecordCount are dropped together with their binary data. A negative limit, the
 * default, means no limit.
 */
using FaceRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;

internal class FaceRecordCache : IFaceRecordStore
{
    public int MaxRecordCount
    {
        get
        {
            return _maxRecordCount;
        }
        set
        {
            _maxRecordCount = value;
        }
    }
    public void SetDatabase(FaceDatabase database)
    {
        lock (_syncRoot)
        {
            _groups = database.Groups;
            _binaryData = database.BinaryRecords;
            _records = database.Records;
            TrimToMaxRecordCount();
        }
    }
    public List<FaceRecognition.Common.FaceRecord> GetRecords()
    {
        lock (_syncRoot)
        {
            return _records.ToList();
        }
    }
    public List<FaceRecognition.Common.FaceGroup> GetGroups()
    {
        lock (_syncRoot)
        {
            return _groups.ToList();
        }
    }
    public List<FaceRecognition.Common.FaceRecordBinaryData> GetBinaryData()
    {
        lock (_syncRoot)
        {
            return _binaryData.ToList();
        }
    }
    public void AddRecord(FaceRecognition.Common.FaceRecord record)
    {
        lock (_syncRoot)
        {
            // Calling GetRecords while holding the lock works because C# locks are re-entrant on
            // the same thread; it returns a copy that is safe to edit.
            List<FaceRecognition.Common.FaceRecord> records = GetRecords();
            // A record with the same Id is removed first, so Ids stay unique and the new record is
            // placed at the end.
            FaceRecognition.Common.FaceRecord existing = records.FirstOrDefault(candidate => candidate.Id == record.Id);
            if (existing != null)
            {
                records.Remove(existing);
            }
            records.Add(record);
            _records = records;
        }
    }
    public void UpdateRecords(List<FaceRecognition.Common.FaceRecord> updatedRecords)
    {
        lock (_syncRoot)
        {
            List<FaceRecognition.Common.FaceRecord> records = GetRecords();
            updatedRecords.ForEach(updated =>
            {
                records.RemoveAll(existing => existing.Id == updated.Id);
            });
            _records = records;
        }
    }
    public void AddGroups(List<FaceRecognition.Common.FaceGroup> newGroups)
    {
        lock (_syncRoot)
        {
            List<FaceRecognition.Common.FaceGroup> groups = GetGroups();
            newGroups.ForEach(added =>
            {
                // Existing groups matching any incoming Id are removed before AddRange, so an
                // incoming group replaces the stored one with its Id.
                groups.RemoveAll(existing => existing.Id == added.Id);
            });
            groups.AddRange(newGroups);
            _groups = groups;
        }
    }
    public void RemoveGroups(List<FaceRecognition.Common.FaceGroup> removedGroups)
    {
        lock (_syncRoot)
        {
            List<FaceRecognition.Common.FaceGroup> groups = GetGroups();
            removedGroups.ForEach(removed =>
            {
                groups.RemoveAll(existing => existing.Id == removed.Id);
            });
            _groups = groups;
        }
    }
    private void TrimToMaxRecordCount()
    {
        // A limit of zero passes both checks and removes every record.
        if (MaxRecordCount < 0)
        {
            return;
        }
        if (_records.Count <= MaxRecordCount)
        {
            return;
        }
        // With a limit of 2 and five records, the Ids of records 3 to 5 are collected before
        // removal, so their binary data can still be matched afterwards.
        var recordIds = _records.Skip(MaxRecordCount).Select(record => record.Id).ToList();
        _records.RemoveRange(MaxRecordCount, _records.Count - MaxRecordCount);
        // ToList takes the matches first, so removing from _binaryData does not change the
        // sequence being enumerated.
        foreach (var binaryData in _binaryData.Where(data => recordIds.Contains(data.RecordId)).ToList())
        {
            _binaryData.Remove(binaryData);
        }
    }

    private int _maxRecordCount = -1;
    private readonly object _syncRoot = new object();
    private List<FaceRecognition.Common.FaceRecord> _records = new List<FaceRecognition.Common.FaceRecord>();
    private List<FaceRecognition.Common.FaceGroup> _groups = new List<FaceRecognition.Common.FaceGroup>();
    private List<FaceRecognition.Common.FaceRecordBinaryData> _binaryData = new List<FaceRecognition.Common.FaceRecordBinaryData>();
}
