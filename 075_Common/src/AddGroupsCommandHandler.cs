/*
 * Handles an add-groups face command. A disabled context or a missing analyzer returns a result at
 * once without touching the database; otherwise the command's Groups go to the context's face
 * database provider. Any exception, including a failed cast, is logged with the command text and
 * returned as a result instead of being rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Settings;

class AddGroupsCommandHandler : FaceCommandExecutor
{
    protected async override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand faceRecognitionCommand,
                                                                      IEventContext eventContext,
                                                                      IFaceAnalyzer faceAnalyzer)
	{
		try
		{
			if( eventContext.IsDisabled )
			{
				return new FaceCommandResult(true, true);
			}

			if( faceAnalyzer == null )
			{
				return new FaceCommandResult(true);
			}

			var command = (AddGroupsCommand)faceRecognitionCommand;
			await eventContext.FaceDatabaseProvider.AddGroupsAsync(command.Groups);

			return new FaceCommandResult();
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, faceRecognitionCommand.ToString());
			return new FaceCommandResult(true);
		}
	}
}
