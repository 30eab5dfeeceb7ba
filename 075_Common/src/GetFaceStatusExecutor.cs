using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

/// <summary>
/// The server side of the client's face database cache (111 FaceDatabaseRemoteProvider.GetFaceStatusesAsync): for each
/// record, whether each of its photos holds an index (a face the engine could read).
/// </summary>
class GetFaceStatusExecutor : FaceCommandExecutor
{
	protected override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		// The result carries no failure flags: a module that is off answers an empty map.
		var statuses = new Dictionary<Guid, List<bool>>();
		if (!context.IsDisabled)
		{
			var photos = context.FaceDatabaseProvider.GetBinaryData().ToLookup(p => p.RecordId);
			foreach (var record in context.FaceDatabaseProvider.GetRecords())
				statuses[record.Id] = photos[record.Id].Select(p => p.FaceCompressedIndex.IsRecognizableFace).ToList();
		}
		return Task.FromResult<FaceCommandResult>(new GetFaceStatusCommandResult(statuses));
	}
}
