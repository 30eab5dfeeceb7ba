using System;
using System.Threading.Tasks;
using System.Windows;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

/// <summary>
/// The server side of the photo editor's face search (111 FaceSelectorVm): the index of the face in the cropped
/// picture the client sends. The picture is the face's crop, so the face takes all of it (relative rectangle 0,0,1,1);
/// the engine gives no landmarks through IFaceAnalyzer. A picture without a face answers empty face data (no index).
/// </summary>
class FindFaceDataExecutor : FaceCommandExecutor
{
	protected override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		if (context.IsDisabled)
			return Task.FromResult<FaceCommandResult>(new FindFaceDataCommandResult(FaceData.GetEmptyFaceData(), true, true));
		// No analyzer before the channel's first frame.
		if (faceIndexFactory == null)
			return Task.FromResult<FaceCommandResult>(new FindFaceDataCommandResult(FaceData.GetEmptyFaceData(), true));
		try
		{
			var c = (FindFaceDataCommand)command;
			var index = faceIndexFactory.CreateIndex(c.FacePattern);
			var faceData = index == null ? FaceData.GetEmptyFaceData()
				: new FaceData(new Rect(0, 0, 1, 1), null, context.IndexSerializer.Compress(index).Bytes);
			return Task.FromResult<FaceCommandResult>(new FindFaceDataCommandResult(faceData));
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return Task.FromResult<FaceCommandResult>(new FindFaceDataCommandResult(FaceData.GetEmptyFaceData(), true));
		}
	}
}
