/*
 * Packs an image, an ellipse center and a half-axis size into a LabelledSegment. The center is
 * stored in Colour and the half-axes in Offset.
 */
namespace Analysis.Bricks
{
	public class SafeFaceVoLInputData : SafeData<LabelledSegment>
	{
		public SafeFaceVoLInputData( SafeImage image, ShortPoint faceEllipseCenter, ShortPair faceEllipseHalfAxisSize )
		{
			Target = new LabelledSegment()
						{
							Frame = image.Target,
							Colour = faceEllipseCenter,
							Offset = faceEllipseHalfAxisSize
						};
		}
	}
}
