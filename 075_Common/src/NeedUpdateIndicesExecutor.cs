using System;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

/// <summary>
/// The server side of the face database window's question (111 FaceDatabaseVm, NeedToUpdateCompleteIndices): the
/// stored indices counted as valid (of the current version and read by the engine's serializer) or not; the indices
/// need an update when any is not.
/// </summary>
class NeedUpdateIndicesExecutor : FaceCommandExecutor
{
	protected override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		if (context.IsDisabled)
			return Task.FromResult<FaceCommandResult>(new NeedUpdateIndicesCommandResult(false, 0, 0, true, true));
		try
		{
			// A photo without an index (no face found in it) is no index and is not counted.
			var indices = context.FaceDatabaseProvider.GetBinaryData().Select(p => p.FaceCompressedIndex)
				.Where(i => i.IsRecognizableFace).ToList();
			var valid = indices.Count(i => i.Version == IndexVersion.Since34 && IsReadable(context, i));
			var invalid = indices.Count - valid;
			return Task.FromResult<FaceCommandResult>(new NeedUpdateIndicesCommandResult(invalid > 0, valid, invalid));
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return Task.FromResult<FaceCommandResult>(new NeedUpdateIndicesCommandResult(false, 0, 0, true));
		}
	}

	private static bool IsReadable(IEventContext context, FaceCompressedIndex index)
	{
		try
		{
			return context.IndexSerializer.Decompress(index) != null;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
