using System;

namespace CommonTools.DetectionAndTracking
{
	/// <summary>
	/// Bit flags. Values combine with OR, and 0 means nothing is needed.
	/// </summary>
	[Flags]
	public enum DetectionAndTrackingOptions
	{
		NothingNeeded = 0,
		DetectingYolo = 1,
		DetectingHumanOpenCv = 2,
		Tracking = 4,
		HumanColorIndexing = 8,
		VehicleAttribIndexing = 0x10,
		HumanEmbeddingIndexing = 0x20,
		VehicleEmbeddingIndexing = 0x40,
		SkeletonDetectAndFilter = 0x80,
		MotionObjects = 0x100,
		TrackingMotionObjects = 0x200,
		// The hard hat analyst's names: no attributes, tracking on or off, attributes (clothes colour) tracked, and
		// detection on every other frame.
		AttributesNotSetted = NothingNeeded,
		TrackingOff = NothingNeeded,
		TrackingOn = Tracking,
		TrackingAttributesOn = HumanColorIndexing,
		EvenOddFrameDetectionOn = 0x400,
		// The tracker's (060) names: frames one after another, static objects removed, the advanced tracker with its
		// detectors, or the simple tracker over the averaged background.
		Serial = 0x800,
		StaticRemover = 0x1000,
		AdvancedWithDetectors = DetectingYolo | Tracking,
		AverageBackground = 0x2000,
		Simple = TrackingMotionObjects,
		// Interactive search's (088) names: the cars' or the general (Navo) detector, what is indexed of cars and of
		// humans (faces, plates, nothing more), or the fast motion-only indexing.
		Cars = 0x4000,
		Navo = 0x8000,
		CarsFace = 0x10000,
		CarsLp = 0x20000,
		CarsNone = 0x40000,
		HumansFace = 0x80000,
		HumansNone = 0x100000,
		Fast = 0x200000
	}
}
