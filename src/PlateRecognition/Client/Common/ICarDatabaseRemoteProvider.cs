/*
 * Asynchronous access to a remote car database. It exposes the database description plus get, add,
 * remove and update operations for car groups and car records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Common
{
    interface ICarDatabaseRemoteProvider
    {
        PlateDatabaseDescription PlateDatabaseDescription { get; }

        Task<List<CarGroup>> GetGroupsAsync();

        Task AddGroupAsync(CarGroup carGroup);

        Task RemoveGroupAsync(CarGroup carGroup);

        Task UpdateGroupAsync(CarGroup carGroup);

        Task<List<CarRecord>> GetRecordsAsync();

        Task AddRecordAsync(CarRecord carRecord);

        Task RemoveRecordAsync(CarRecord carRecord);

        Task UpdateRecordAsync(CarRecord carRecord);
    }
}
