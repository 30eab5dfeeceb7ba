/*
 * Declares a store that loads all its content asynchronously as one snapshot and has separate
 * asynchronous add, update and delete calls for records and groups.
 */
using System.Threading.Tasks;
using PlateRecognition.Common;

internal interface ICarDataStore {
    Task<CarGroupSnapshot> LoadSnapshotAsync();
    Task AddRecordAsync(CarRecord record);
    Task UpdateRecordAsync(CarRecord record);
    Task DeleteRecordAsync(CarRecord record);
    Task AddGroupAsync(CarGroup group);
    Task UpdateGroupAsync(CarGroup group);
    Task DeleteGroupAsync(CarGroup group);
}
