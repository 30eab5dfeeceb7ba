/*
 * Base for command executors: ExecuteAsync rejects a null command or context, then delegates to
 * the derived ExecuteCommandAsync and passes the analyzer through even when it is null.
 */
using System;
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;

abstract class FaceCommandExecutor
{
	public async Task<FaceCommandResult> ExecuteAsync(FaceCommand command, IEventContext context, IFaceAnalyzer faceIndexFactory)
	{
		if (command == null)
			throw new ArgumentNullException("command");
		if (context == null)
			throw new ArgumentNullException("commandExecutionContext");

		FaceCommandResult result = await ExecuteCommandAsync(command, context, faceIndexFactory);
		return result;
	}

	protected abstract Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command,
		IEventContext context,
		IFaceAnalyzer faceIndexFactory);
}
