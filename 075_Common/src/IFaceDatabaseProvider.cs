/*
 * Declares face database access: synchronous reads of records, groups, binary data and the record
 * count, an asynchronous pattern lookup by person id, and asynchronous changes to patterns,
 * records and groups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FaceRecognition.Common;

interface IFaceDatabaseProvider
{
	List<FaceRecord> GetRecords();
	List<FaceGroup> GetGroups();
	List<FaceRecordBinaryData> GetBinaryData();

	Task<FacePatterns> GetPatternsAsync(Guid personId);
	int GetRecordCount();

	Task AddPatternsAsync(FaceRecord record, FacePatterns patterns);
	Task UpdatePatternsAsync(FaceRecord record, FacePatterns patterns);
	Task RemoveRecordsAsync(List<FaceRecord> records);

	Task AddGroupsAsync(List<FaceGroup> groups);
	Task RemoveGroupsAsync(List<FaceGroup> groups);
	Task UpdateGroupsAsync(List<FaceGroup> groups);
}
