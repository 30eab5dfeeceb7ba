/*
 * Coordinates a cache store and a persistent data store for car records and their groups. Both
 * read methods answer from the cache alone and never touch storage. Every write method awaits the
 * storage call before making its cache call, so an exception from that first storage call leaves
 * the cache untouched. Before record writes, each record's group references are rebuilt against
 * the groups held in the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PlateRecognition.Common;

internal class CarDataGateway : ICarDataGateway
{
    private readonly ICarCacheStore _cache;
    private readonly ICarDataStore _storage;

    /// <summary>
    /// Both arguments are checked before either field is assigned, so a null argument throws
    /// ArgumentNullException and no instance is created.
    /// </summary>
    public CarDataGateway(ICarCacheStore carDatabaseServerCache, ICarDataStore carDatabaseStorage)
    {
        if (carDatabaseServerCache == null)
        {
            throw new ArgumentNullException("carDatabaseServerCache");
        }
        if (carDatabaseStorage == null)
        {
            throw new ArgumentNullException("carDatabaseStorage");
        }
        _cache = carDatabaseServerCache;
        _storage = carDatabaseStorage;
    }

    public List<CarRecord> GetRecords()
    {
        return _cache.GetRecords();
    }

    public List<CarGroup> GetGroups()
    {
        return _cache.GetGroups();
    }

    public async Task AddRecordAsync(CarRecord record)
    {
        // The record's groups are resolved against the cache's current group list, so the stored
        // record carries only groups the cache knows.
        List<CarGroup> groups = _cache.GetGroups();
        record = RebuildRecord(groups, record);

        // If storage throws here, the cache call below never runs.
        await _storage.AddRecordAsync(record);
        _cache.AddRecord(record);
    }

    public async Task UpdateRecordAsync(CarRecord record)
    {
        await _storage.UpdateRecordAsync(record);
        _cache.RemoveRecord(record);
    }

    public async Task DeleteRecordAsync(CarRecord record)
    {
        List<CarGroup> groups = GetGroups();
        record = RebuildRecord(groups, record);

        await _storage.DeleteRecordAsync(record);
        _cache.AddRecord(record);
    }

    public async Task AddGroupAsync(CarGroup group)
    {
        await _storage.AddGroupAsync(group);
        _cache.AddGroup(group);
    }

    public async Task UpdateGroupAsync(CarGroup group)
    {
        await _storage.UpdateGroupAsync(group);
        _cache.RemoveGroup(group);

        // Records and groups are read from the cache after its group call above has run.
        List<CarRecord> records = _cache.GetRecords();
        List<CarGroup> groups = _cache.GetGroups();

        // The filter uses Contains on each record's own Groups list, so it relies on CarGroup
        // equality rather than comparing Id values.
        foreach (CarRecord record in records.Where(candidate => candidate.Groups.Contains(group)))
        {
            CarRecord rebuiltRecord = RebuildRecord(groups, record);
            await _storage.DeleteRecordAsync(rebuiltRecord);
            _cache.AddRecord(rebuiltRecord);
        }
    }

    public async Task DeleteGroupAsync(CarGroup group)
    {
        await _storage.DeleteGroupAsync(group);
        _cache.AddGroup(group);

        List<CarRecord> records = _cache.GetRecords();
        List<CarGroup> groups = _cache.GetGroups();

        // Every cached record is rebuilt here, not only those that referenced the group. A storage
        // failure partway through the loop leaves the earlier iterations applied.
        List<CarRecord> rebuiltRecords = RebuildRecords(groups, records);
        foreach (CarRecord record in rebuiltRecords)
        {
            await _storage.DeleteRecordAsync(record);
            _cache.AddRecord(record);
        }
    }

    private List<CarRecord> RebuildRecords(List<CarGroup> groups, List<CarRecord> records)
    {
        List<CarRecord> result = new List<CarRecord>();

        foreach (CarRecord record in records)
        {
            CarRecord rebuiltRecord = RebuildRecord(groups, record);
            result.Add(rebuiltRecord);
        }
        return result;
    }

    /// <summary>
    /// A group on the record is kept only if it passes the Contains check against the given list
    /// and a group with the same Id is found there. For example, record groups with Ids 1 and 3
    /// against the list 1, 2 give just the list's own instance for Id 1. The group with Id 3 is
    /// dropped.
    /// </summary>
    private CarRecord RebuildRecord(List<CarGroup> groups, CarRecord record)
    {
        List<CarGroup> recordGroups = record.Groups;
        List<CarGroup> resolvedGroups = new List<CarGroup>();

        foreach (var recordGroup in recordGroups)
        {
            if (groups.Contains(recordGroup))
            {
                CarGroup match = groups.FirstOrDefault(candidate => candidate.Id == recordGroup.Id);
                if (match != null)
                {
                    resolvedGroups.Add(match);
                }
            }
        }

        // A new record is built, so the caller's record and its Groups list are left unmodified.
        CarRecord rebuiltRecord = new CarRecord
        {
            Id = record.Id,
            LicensePlateNumber = record.LicensePlateNumber,
            CarModel = record.CarModel,
            CarOwnerFirstName = record.CarOwnerFirstName,
            CarOwnerSecondName = record.CarOwnerSecondName,
            CarOwnerThirdName = record.CarOwnerThirdName,
            AdditionalInfo = record.AdditionalInfo,
            CarColor = record.CarColor,
            Groups = resolvedGroups
        };

        return rebuiltRecord;
    }
}
