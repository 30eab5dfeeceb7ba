namespace Analysis.Bricks
{
	/// <summary>
	/// Input for the variance-of-Laplacian processor: a single image.
	/// </summary>
	public class SafeVoLInputData : SafeData<NodeSegment>
	{
		public SafeVoLInputData( SafeImage image )
		{
			Target = new NodeSegment()
						{
							_8PIY22Z43oEdckJdTa0ZYJag4df = image.Target
						};
		}
	}
}
