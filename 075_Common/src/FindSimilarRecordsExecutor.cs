using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

/// <summary>
/// The server side of the search by photo (111 FaceDatabaseVm, FaceSelectorVm): the records whose stored faces match
/// the given indices, each index's best match in the database's index storage at MinSimilarityPercent or above
/// (percent of the engine's 0..1 similarity).
/// </summary>
class FindSimilarRecordsExecutor : FaceCommandExecutor
{
	protected override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		if (context.IsDisabled || context.IndexStorage == null)
			return Task.FromResult<FaceCommandResult>(new FindSimilarRecordsCommandResult(new HashSet<Guid>(), true, context.IsDisabled));
		try
		{
			var c = (FindSimilarRecordsCommand)command;
			var found = new HashSet<Guid>();
			foreach (var index in c.Indexes)
			{
				// A photo without a face has no index to compare.
				if (!index.IsRecognizableFace)
					continue;
				if (context.IndexStorage.TryFindMatch(context.IndexSerializer.Decompress(index), c.MinSimilarityPercent / 100.0, out var id))
					found.Add(id);
			}
			return Task.FromResult<FaceCommandResult>(new FindSimilarRecordsCommandResult(found));
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return Task.FromResult<FaceCommandResult>(new FindSimilarRecordsCommandResult(new HashSet<Guid>(), true));
		}
	}
}
