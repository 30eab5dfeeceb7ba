/*
 * Executes an update-groups command by casting it to UpdateGroupsCommand and handing its groups to
 * the face database provider, returning a result with both flags false on success.
 */
using System;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Commands;


class UpdateGroupsCommandHandler : FaceCommandExecutor
{
	protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand faceCommand, IEventContext context, IFaceAnalyzer analyzer)
	{
		try
		{
			// A disabled context returns at once with both flags true; a missing analyzer, or any
			// exception, gives true and false.
			if (context.IsDisabled)
			{
				return new FaceCommandResult(true, true);
			}

			if (analyzer==null)
			{
				return new FaceCommandResult(true, false);
			}
			
			UpdateGroupsCommand command = (UpdateGroupsCommand)faceCommand;
			await context.FaceDatabaseProvider.UpdateGroupsAsync(command.Groups);
			return new FaceCommandResult(false, false);
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, faceCommand.ToString());
			return new FaceCommandResult(true, false);
		}
	}
}
