/*
 * Declares a disposable analyzer that is configured from a context and turns an image and a motion
 * map into detected objects plus an output image.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;

// ReSharper disable once CheckNamespace
public interface IMotionAnalyzer
	: IDisposable
{
	void Configure(ProcessingContext context);
	List<DetectedObject> Analyze(
		ImageData image,
		MotionMap motionMap,
		out ImageData output);
}
