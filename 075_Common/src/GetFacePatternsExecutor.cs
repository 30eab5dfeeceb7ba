/*
 * Loads the stored face patterns for each requested person id into a dictionary keyed by that id.
 * It returns an empty dictionary with error flags when the context is disabled, no analyzer is
 * given or an unexpected exception occurs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

class GetFacePatternsExecutor : FaceCommandExecutor
{
	protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		try
		{
			if (context.IsDisabled)
			{
				return new GetFacePatternsCommandResult(new Dictionary<Guid, FacePatterns>(), true, true);
			}

			if (faceIndexFactory == null)
			{
				return new GetFacePatternsCommandResult(new Dictionary<Guid, FacePatterns>(), true, false);
			}

			var c = (GetFacePatternsCommand)command;
			var facePatterns = new Dictionary<Guid, FacePatterns>();
			foreach (var personId in c.PersonPersonIds)
			{
				// A failure for one person, including a repeated id rejected by Dictionary.Add, is
				// logged and that id is left out while the rest still load.
				try
				{
					facePatterns.Add(personId, await context.FaceDatabaseProvider.GetPatternsAsync(personId));
				}
				catch (Exception ex)
				{
					LogManager.LogException(ex, "GetFacePatternsAsync" + personId);
				}
			}
			
			return new GetFacePatternsCommandResult(facePatterns, false, false);
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return new GetFacePatternsCommandResult(new Dictionary<Guid, FacePatterns>(), true, false);
		}
	}
}
