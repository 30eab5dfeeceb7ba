/*
 * Packs both contours, the image size and two doubles into a VertexEdgeRecord. The current contour
 * goes to Start and the previous contour to End; the previous rate goes to Min and the frame time
 * gap in ms to Max.
 */
namespace Analysis.Bricks
{
	public class SafeContourRateMeasuringInputData:SafeData<VertexEdgeRecord>
	{
		public SafeContourRateMeasuringInputData( SafeContour currentContour, SafeContour previousContour
													, ShortPair imageSize 
													, double previousContourChangingRate, double timeDifferenceBetweenFramesMs )
		{
			Target = new VertexEdgeRecord
						{
							Start = currentContour.Target,
							End = previousContour.Target,
							Offset = imageSize,
							Min = previousContourChangingRate,
							Max = timeDifferenceBetweenFramesMs
						};
		}
	}
}
