/*
 * Holds car records and groups in memory behind one lock. LoadSnapshot swaps in both lists from a
 * snapshot. The add and remove methods copy the current list, edit the copy and then replace the
 * field, so lists handed out earlier never change. Each reader gets its own copy.
 */
using System.Collections.Generic;
using System.Linq;
using PlateRecognition.Common;

class CarDatabaseCache
    : ICarCacheStore
{
    private readonly object _lock = new object();
    /// <summary>
    /// This list is never edited in place; it is only replaced.
    /// </summary>
    private List<CarRecord> _records = new List<CarRecord>();
    private List<CarGroup> _groups = new List<CarGroup>();

    public void LoadSnapshot(CarGroupSnapshot snapshot) {
        lock (_lock) {
            _groups = snapshot.Groups;
            _records = snapshot.Records;
        }
    }

    public List<CarRecord> GetRecords() {
        lock (_lock) {
            return _records.ToList();
        }
    }

    public List<CarGroup> GetGroups() {
        lock (_lock) {
            return _groups.ToList();
        }
    }

    public void AddRecord(CarRecord record) {
        lock (_lock) {
            // GetRecords takes the same lock again, which Monitor allows on the owning thread, and
            // returns a copy that can be edited.
            var records = GetRecords();
            // Records match on Id only, so adding Id 5 when Id 5 already exists replaces the old
            // record.
            var existing = records.FirstOrDefault(_ => _.Id == record.Id);
            if (existing != null)
                records.Remove(existing);
            records.Add(record);
            _records = records.ToList();
        }
    }

    public void AddGroup(CarGroup group) {
        lock (_lock) {
            var car = GetGroups();
            // Для каждого id только одна группа
            car.RemoveAll(_ => _.Id == group.Id);
            car.Add(group);
            _groups = car.ToList();
        }
    }

    public void RemoveRecord(CarRecord record) {
        lock (_lock) {
            var records = GetRecords();
            // Removing an unknown Id leaves the contents unchanged, though the list is still
            // replaced.
            var existing = records.FirstOrDefault(_ => _.Id == record.Id);
            if (existing != null)
                records.Remove(existing);
            _records = records.ToList();
        }
    }

    public void RemoveGroup(CarGroup group) {
        lock (_lock) {
            var groups = GetGroups();
            var existing = groups.FirstOrDefault(_ => _.Id == group.Id);
            if (existing != null)
                groups.Remove(existing);
            _groups = groups.ToList();
        }
    }
}
