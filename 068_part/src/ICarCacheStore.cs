/*
 * Declares a store that is filled from a whole snapshot and then changed one record or group at a
 * time.
 */
using System.Collections.Generic;
using PlateRecognition.Common;

internal interface ICarCacheStore
{
    void LoadSnapshot(CarGroupSnapshot snapshot);
    List<CarRecord> GetRecords();
    List<CarGroup> GetGroups();
    void AddRecord(CarRecord record);
    void AddGroup(CarGroup group);
    void RemoveRecord(CarRecord record);
    void RemoveGroup(CarGroup group);
}
