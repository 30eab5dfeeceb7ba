/*
 * Declares an asynchronous face database session: OpenAsync returns the FaceDatabase, and the
 * other methods add, update, fetch or remove person patterns and records, and add, remove or
 * update groups, with records removed singly or as a list.
 */
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;

interface IFaceDatabaseSession
{
	Task<FaceDatabase> OpenAsync();
	Task AddPatternsAsync(FaceRecord record, FacePatterns patterns);
	Task RemoveRecordsAsync(System.Collections.Generic.List<FaceRecord> records);
	Task UpdatePatternsAsync(FaceRecord record, FacePatterns patterns);
	Task RemoveRecordAsync(FaceRecord record);
	Task<FacePatterns> GetPatternsAsync(System.Guid personId);
	Task AddGroupsAsync(System.Collections.Generic.List<FaceGroup> groups);
	Task RemoveGroupsAsync(System.Collections.Generic.List<FaceGroup> groups);
	Task UpdateGroupsAsync(System.Collections.Generic.List<FaceGroup> groups);
}
