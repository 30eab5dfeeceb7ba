/*
 * Declares a clustering callback delegate and the contracts for a human classifier and a mixture
 * scorer. ClassifyFrame returns the detected objects and passes a result image back through an out
 * parameter. TryUpdate takes samples by ref, so an implementation can replace the caller's
 * collection.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The callback gets an object index, the image, a motion map, a topology, a cluster limit and a
/// background image, and returns per-cluster statistics.
/// </summary>
public delegate List<ClusterStatistics> ClusterizationHandler(int objix, Gardalor.ImageData image, Gardalor.Analysis.MotionMap clsObjectMap, ObjectTopology topology, int maxClusters, Gardalor.Analysis.BackgroundImage backgroundImage);
public interface IHumanClassifier : IDisposable
{
	void Initialize(CascadeSettings settings);
	List<DetectedObjectBase> ClassifyFrame(Gardalor.ImageData image, Gardalor.Analysis.MotionMap motionMap, out Gardalor.ImageData resultImage);
}
public struct WeightedObject
{
	public LayerStack Item;
	public double Weight;
}
public interface IMixtureScorer
{
	double ComputeScore(LayerStack layers, SampleCollection samples);
	bool TryUpdate(Classifier2 classifier, LayerStack layers, ref SampleCollection samples, bool force);
	/// <summary>
	/// All three statistics are returned through out parameters rather than as a return value.
	/// </summary>
	void GetStatistics(out double mean, out double variance, out double weight);
}
