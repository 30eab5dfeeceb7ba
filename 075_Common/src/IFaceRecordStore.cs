/*
 * Declares a record store that is given a FaceDatabase, reads records, groups and binary data,
 * adds records and groups, updates records and removes groups.
 */
using System.Collections.Generic;
using FaceRecognition.Common;
using FaceRecognition.Settings;

interface IFaceRecordStore
{
    void SetDatabase(FaceDatabase database);
    List<FaceRecord> GetRecords();
    List<FaceGroup> GetGroups();
    List<FaceRecordBinaryData> GetBinaryData();
    
    void AddRecord(FaceRecord record);

    void AddGroups(List<FaceGroup> groups);
    void UpdateRecords(List<FaceRecord> records);

    void RemoveGroups(List<FaceGroup> groups);
}
