/*
 * ObjectCluster wraps a TreeClassifierDetector. Initialize hands the settings and path to the base
 * Load, and the properties then read the base classifiers list. HasObjects is true only when that
 * list exists and is not empty. FirstLabel and MinObjHeight read the first classifier and fall
 * back to 0 when the list is missing or empty. DetectObjects forwards to the base Detect with the
 * loaded classifiers and throws away the result image. The rest of the file declares the contracts
 * and structs for frame processors, cluster classifiers, index storage and encoder factories.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Classifier.HumanClassifier.CylindricClassification;
using Gardalor.Analysis.Classifier.HumanClassifier.MixtureDistributionClassification;
using System;
using System.Collections.Generic;
using System.Drawing;
public class ObjectCluster : TreeClassifierDetector
{
	public void Initialize(CascadeSettings settings, string path)
	{
		this.Load(settings, path);
	}
	public bool HasObjects
	{
		get
		{
			return this.classifiers != null && this.classifiers.Count != 0;
		}
	}
	public int FirstLabel
	{
		get
		{
			// This guard means a null or empty list yields 0 instead of throwing on the [0] index.
			if (!this.HasObjects)
			{
				return 0;
			}
			// Only the first classifier counts: with classifiers labelled 3 and 7, the result is
			// 3.
			return this.classifiers[0].ClusterId;
		}
	}
	public double MinObjHeight
	{
		get
		{
			if (!this.HasObjects)
			{
				return 0.0;
			}
			return this.classifiers[0].GetMinHeight();
		}
	}
	public List<DetectedObjectBase> DetectObjects(Gardalor.ImageData image, int width, int height, List<Rectangle> regions, int frameIndex, PerspectiveModel context)
	{
		Gardalor.ImageData resultImage;
		// The result image that Detect produces is discarded, so callers get only the list of
		// detected objects.
		return this.Detect(image, width, height, this.classifiers, regions, frameIndex, context, out resultImage, false);
	}
}
public interface IFrameProcessor
{
	void ProcessFrame(byte[] frame, int width, int height, int stride, IObjectList objects, Rectangle area);
	double ComputeDistance(int x, int y, LayerStack layers);
	bool TryMatch(byte[] frame, LayerStack layers);
	void Reset(LayerStack layers);
	int ImageWidth { get; }
	int ImageHeight { get; }
}
public struct MotionRegion
{
	public Gardalor.Analysis.MotionMap Map;
	public int FrameIndex;
	public int Channel;
	public Rectangle Bounds;
}
public struct ClassifiedFrame
{
	public TrainingSettings Image;
	public int ObjectCount;
	public Classifier2 Background;
	public List<ClassifierNode> Objects;
}
public interface IClusterClassifier
{
	List<DetectedObjectBase> GetObjects(IFrameProcessor processor, int width, int height);
	/// <summary>
	/// The cluster result is the int return value, and the score is passed back separately through
	/// an out parameter.
	/// </summary>
	int Classify(IFrameProcessor processor, int width, int height, double threshold, out double score, List<LayerStack> layers);
	void Update(IFrameProcessor processor);
	double GetMinHeight();
	int ObjectId { get; }
	int ClusterId { get; }
}
/// <summary>
/// Being internal, this storage contract is visible only inside its own assembly.
/// </summary>
internal interface IIndexStorage
{
	IObjectIndexQueue GetIndexBuilder(Guid channelID);
	IIndexatingSearcher GetIndexSearcher();
	void SaveStructures();
	void Destroy(Guid channelID);
}
public interface IEncoderFactory
{
	Gardalor.Analysis.IImageEncoder CreateEncoder(string name, int quality);
}
