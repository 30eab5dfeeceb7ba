/*
 * Keeps a remote face-pattern session and a local record store in step for records and groups.
 * Each changing call sends its change to the session first and then applies it to the store, so a
 * session call that throws leaves the store untouched. Records are rebuilt as new FaceRecord
 * copies whose Groups hold only groups found in a given list. Group removals and updates also
 * rebuild the records that reference the affected groups and write them back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition.Common;

namespace FaceRecognition.Server.Common
{
    /// <summary>
    /// Слой абстракции над сервис провайдерами
    /// </summary>
    internal class FaceDatabaseProvider : IFaceDatabaseProvider
    {
        public int BatchSize { get; set; } = 10;

        #region Constructor

        private readonly IFaceDatabaseSession _session;
        private readonly IFaceRecordStore _store;

        public FaceDatabaseProvider(
            IFaceRecordStore store,
            IFaceDatabaseSession session)
        {
            _session = session;
            _store = store;
        }

        #endregion

        public List<FaceRecord> GetRecords()
        {
            return _store.GetRecords();
        }

        public List<FaceGroup> GetGroups()
        {
            return _store.GetGroups();
        }

        public List<FaceRecordBinaryData> GetBinaryData()
        {
            return _store.GetBinaryData();
        }

        public async Task<FacePatterns> GetPatternsAsync(System.Guid id)
        {
            return await _session.GetPatternsAsync(id);
        }

        public int GetRecordCount()
        {
            return BatchSize;
        }

        public async Task AddPatternsAsync(FaceRecord record, FacePatterns patterns)
        {
            var groups = _store.GetGroups();
            // The record's Groups are cut down to groups the store already holds, so a group
            // missing from the store is dropped before the record reaches the session or the
            // store.
            record = BuildRecordWithGroups(groups, record);
            await _session.AddPatternsAsync(record, patterns);
            _store.AddRecord(record);
        }

        public async Task RemoveRecordsAsync(List<FaceRecord> records)
        {
            await _session.RemoveRecordsAsync(records);
            _store.UpdateRecords(records);
        }

        public async Task UpdatePatternsAsync(FaceRecord record, FacePatterns patterns)
        {
            var groups = _store.GetGroups();
            record = BuildRecordWithGroups(groups, record);
            await _session.UpdatePatternsAsync(record, patterns);
            _store.AddRecord(record);
        }

        public async Task AddGroupsAsync(List<FaceGroup> groups)
        {
            await _session.AddGroupsAsync(groups);
            _store.AddGroups(groups);
        }

        public async Task RemoveGroupsAsync(List<FaceGroup> groups)
        {
            // The store keeps the removed groups until the last line of this method, after every
            // affected record has been handled.
            await _session.RemoveGroupsAsync(groups);
            var records = DetachGroupsFromRecords(groups);
            foreach (var record in records)
            {
                await _session.RemoveRecordAsync(record);
                _store.AddRecord(record);
            }

            _store.RemoveGroups(groups);
        }

        public async Task UpdateGroupsAsync(List<FaceGroup> groups)
        {
            await _session.UpdateGroupsAsync(groups);
            // The groups are written to the store before it is read back, so the list read back
            // includes the groups just passed in.
            _store.AddGroups(groups);

            var allRecords = _store.GetRecords();
            var allGroups = _store.GetGroups();
            // Only records that reference at least one of the passed groups are picked, so records
            // outside these groups are left alone.
            var records = allRecords
               .Where(record => record.Groups.Any(groups.Contains))
               .ToList();

            var rebuiltRecords = BuildRecordsWithGroups(allGroups, records);
            foreach (var record in rebuiltRecords)
            {
                await _session.RemoveRecordAsync(record);
                _store.AddRecord(record);
            }
        }

        private FaceRecord BuildRecordWithGroups(List<FaceGroup> groups, FaceRecord record)
        {
            // BuildRecordsWithGroups returns one copy for each input record, so the one-element
            // list always has a first element.
            return BuildRecordsWithGroups(groups, new List<FaceRecord> { record }).First();
        }

        private List<FaceRecord> DetachGroupsFromRecords(List<FaceGroup> groups)
        {
            var allGroups = _store.GetGroups();
            var records = _store.GetRecords();

            // Subtracting the removed groups from all stored groups means the rebuilt records keep
            // every other group. For example, stored {A, B, C} and removed {B} leave {A, C}.
            var remainingGroups = allGroups.Except(groups).ToList();
            var affectedRecords = records.Where(record => record.Groups.Any(groups.Contains)).ToList();

            return BuildRecordsWithGroups(remainingGroups, affectedRecords);
        }

        public List<FaceRecord> BuildRecordsWithGroups(List<FaceGroup> groups, List<FaceRecord> records)
        {
            var result = new List<FaceRecord>();
            foreach (var record in records)
            {
                // The result follows the order of the passed group list, not the record's own
                // order, and leaves out groups the list lacks. For example, record groups {A, B,
                // C} and list {C, A} give {C, A}.
                var recordGroups = groups.Where(group => record.Groups.Contains(group)).ToList();
                // A new object is built for each record, so the input records keep their original
                // Groups. An empty input list returns an empty list.
                var faceRecord = new FaceRecord
                {
                    Id = record.Id,
                    LastName = record.LastName,
                    FirstName = record.FirstName,
                    Patronymic = record.Patronymic,
                    Groups = recordGroups,
                    AdditionalInfo = record.AdditionalInfo,
                };
                result.Add(faceRecord);
            }

            return result;
        }
    }
}
