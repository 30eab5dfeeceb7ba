using System;
using System.Collections.Generic;

namespace Gardalor.Analysis
{
	/// <summary>
	/// An indexator's work on a channel's frames (MacroscopIndexatorPlugin): settings, motion detection and classification on a
	/// picture, indexing the motion objects of a frame, and the channel's index queue (StoreObject in, FindIndexes out).
	/// </summary>
	public abstract class MotionAnalysisScope : IDisposable
	{
		public abstract Guid PluginId();

		public abstract void SetParameters(CascadeSettingsBase parameters);

		public abstract MotionMap DetectMotion(ImageData image, MotionMap map, out ImageData result);

		public abstract MotionMap ClassifyMotion(ImageData image, PossibleClasses classSet, bool collectObject);

		public abstract void IndexFrame(ImageData image, MotionMap map, BackgroundImage background, FrameSettings settings);

		public abstract void StoreObject(AbstractIndex objectIndex, Guid objectId, DateTime startCapturingTime, Guid parentActorId);

		public abstract bool FindIndexes(ref List<int> indexes, ref Guid objectId, ref DateTime startCapturingTime, ref Guid parentActorId);

		public abstract void ReleaseSource();

		public abstract void Shutdown();

		/// <summary>Ends a scope made for one piece of work (107's CrossCameraStartLinkFinder uses one a frame): released
		/// and shut down as 014's ChannelAnalyser releases its indexators.</summary>
		public void Dispose()
		{
			ReleaseSource();
			Shutdown();
		}
	}

	/// <summary>How a frame is indexed (MotionAnalysisScope.IndexFrame): objects drawn by the user, colours only, colours read from a file.</summary>
	public class FrameSettings
	{
		public bool IsDrawn;

		public bool ColorIndexation;

		public bool LoadColorsFromFile;

		// Set by 107's CrossCameraStartLinkFinder, all false (the frame is only indexed, its objects' indexes read back):
		// IndexFrame itself stores, tracks and updates no background (014's ChannelAnalyser stores what it indexed).
		public bool StoreResult;

		public bool TrackObjects;

		public bool UpdateBackground;
	}
}
