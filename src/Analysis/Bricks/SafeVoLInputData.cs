/*
 * Wraps a single image's Target as the Frame of a NodeSegment.
 */
namespace Analysis.Bricks
{
	public class SafeVoLInputData : SafeData<NodeSegment>
	{
		public SafeVoLInputData( SafeImage image )
		{
			Target = new NodeSegment()
						{
							Frame = image.Target
						};
		}
	}
}
