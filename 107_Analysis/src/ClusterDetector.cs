/*
 * Adds helpers on top of ObjectDetectorBase. The class id and the minimum object height come from
 * the first tracker, or are 0 when Trackers is null or empty. A short DetectObjects overload
 * supplies the detector's own Trackers.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;

public class ClusterDetector :
	ObjectDetectorBase
{
	public new void Report(ProcessingContext context, string message) => WriteLog(context, message);

	public bool HasTrackers => Trackers != null && Trackers.Count != 0;

	public int ClassId => !HasTrackers ? 0 : Trackers[0].ClassId;

	public double MinObjHeight => !HasTrackers ? 0 : Trackers[0].GetMinObjectHeight();

	/// <summary>
	/// Calls the full overload with the detector's own Trackers and false as the last argument, and
	/// discards its out result.
	/// </summary>
	public List<DetectedObject> DetectObjects(Gardalor.ImageData image, int minPixels, int backgroundMin, List<System.Drawing.Rectangle> objectSizes, int framesToBuildTopology, ClusterOptions options) =>
		DetectObjects(image, minPixels, backgroundMin, Trackers, objectSizes, framesToBuildTopology, options, out _, false);
}
