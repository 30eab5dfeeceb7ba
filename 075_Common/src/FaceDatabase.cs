/*
 * Holds face groups, records and binary record data as three lists, returning the very list
 * objects passed in, so edits made through a property are seen by anyone else holding those lists.
 */
using System.Collections.Generic;
using FaceRecognition.Common;

internal class FaceDatabase
{
    private readonly List<FaceGroup> _groups;
    private readonly List<FaceRecord> _records;
    private readonly List<FaceRecordBinaryData> _recordsBinaryData;

    public List<FaceGroup> Groups
    {
        get { return _groups; }
    }

    public List<FaceRecord> Records
    {
        get { return _records; }
    }

    public List<FaceRecordBinaryData> BinaryRecords
    {
        get { return _recordsBinaryData; }
    }

    /// <summary>
    /// Arguments are stored without checks or copying, so a null argument makes its property return
    /// null.
    /// </summary>
    public FaceDatabase(List<FaceGroup> groups, List<FaceRecord> records, List<FaceRecordBinaryData> binaryRecords)
    {
        _groups = groups;
        _records = records;
        _recordsBinaryData = binaryRecords;
    }
}
