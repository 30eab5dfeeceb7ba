/*
 * Declares access to car records and groups, where the lists are read synchronously and each add,
 * update or delete for either kind returns a task to await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PlateRecognition.Common;

internal interface ICarDataGateway
{
    List<CarRecord> GetRecords();
    List<CarGroup> GetGroups();
    Task AddRecordAsync(CarRecord record);
    Task UpdateRecordAsync(CarRecord record);
    Task DeleteRecordAsync(CarRecord record);
    Task AddGroupAsync(CarGroup group);
    Task UpdateGroupAsync(CarGroup group);
    Task DeleteGroupAsync(CarGroup group);
}
