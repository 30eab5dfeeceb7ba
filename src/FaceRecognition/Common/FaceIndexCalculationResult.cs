/*
 * Immutable pair of a face index and an error message, both fixed at construction.
 */
namespace FaceRecognition.Common
{
	public sealed class FaceIndexCalculationResult
	{
		public FaceIndexCalculationResult(IFaceIndex faceIndex, string errorMessage)
		{
			FaceIndex = faceIndex;
			ErrorMessage = errorMessage;
		}

		public IFaceIndex FaceIndex { get; }
		public string ErrorMessage { get; }
	}
}
