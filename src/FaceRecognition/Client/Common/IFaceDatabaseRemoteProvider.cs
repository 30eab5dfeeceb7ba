/*
 * Asynchronous contract for reading and changing a face database held remotely. Groups are listed,
 * added, updated and removed in batches. Records come back keyed by id, and their patterns and
 * portraits are fetched for a chosen list of record ids. Searches run either from one face pattern
 * or from compressed indices with a minimum similarity percent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using FaceRecognition.Commands;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Common
{
    internal interface IFaceDatabaseRemoteProvider
    {
        IPluginClientToolSet PluginToolSet { get; }
        FaceDatabaseDescription FaceDatabaseDescription { get; }
        Task<List<FaceGroup>> GetGroupsAsync();
        Task<Dictionary<Guid, FaceRecord>> GetRecordsAsync();
        Task AddGroupsAsync(List<FaceGroup> groups);
        /// <summary>
        /// Adding and updating a record both send the record with its face patterns and a list of
        /// byte-array indices, and both return a command result.
        /// </summary>
        Task<PersonsCommandResult> AddRecordAsync(FaceRecord record, FacePatterns facePatterns, List<byte[]> indices);
        Task<Dictionary<Guid, FacePatterns>> GetFacePatternsAsync(List<Guid> recordIds);
        Task<Dictionary<Guid, ImageCompressed24Bit>> GetPortraitsAsync(List<Guid> recordIds);
        Task<Dictionary<Guid, List<bool>>> GetFaceStatusesAsync();
        Task<bool> NeedUpdateIndices();
        Task RemoveGroupsAsync(List<Guid> groupsIds);
        Task RemoveRecordsAsync(List<Guid> recordsIds);
        Task UpdateGroupsAsync(List<FaceGroup> groups);
        Task<PersonsCommandResult> UpdateRecordAsync(FaceRecord records, FacePatterns facePatterns, List<byte[]> indices);
        Task<FindFaceDataCommandResult> GetFaceDataAsync(FacePattern facePattern);
        Task<FindSimilarRecordsCommandResult> FindSimilarRecordsAsync(IReadOnlyList<FaceCompressedIndex> indexes, int minSimilarityPercent);
    }
}
