using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

/// <summary>
/// The indexators of a channel whose config enables indexing (SecChannel.IsIndexatorEnabled): on the first picture it
/// analyses, the analyser makes one of each indexator type a plug-in registered (ServerPluginHost.IndexatorTypes, e.g.
/// 107's MacroscopIndexatorPlugin) with the channel's id, and starts the analysis library (AnalysisInitializer, which
/// opens the search index). Each then gets every decoded picture with the motion the server's detector found on it:
/// it detects and describes the objects (DetectMotion), indexes them (IndexFrame), and each object it gave an index
/// goes to the channel's index queue (StoreObject), which the interactive search reads (SearchIndexFacade). An
/// indexator failing on a picture is logged and keeps getting pictures; the indexators are released with the analyser.
/// </summary>
internal partial class ChannelAnalyser
{
	private readonly object _indexatorsSyncRoot = new object();
	private List<MotionAnalysisScope> _indexators;

	private bool HasIndexators
	{
		get { return _channelDef != null && _channelDef.IsIndexatorEnabled; }
	}

	private void RunIndexators(ImageData image, MotionMap motionMap, BackgroundImage background)
	{
		if (motionMap == null)
			return;
		foreach (var indexator in GetIndexators())
		{
			try
			{
				ImageData detectedImage;
				var detected = indexator.DetectMotion(image, motionMap, out detectedImage);
				indexator.IndexFrame(detectedImage, detected, background, new FrameSettings());
				foreach (var motionObject in detected.motionObjects)
				{
					var description = motionObject.ObjectDescription as MotionObjectDescription;
					if (description != null && description.GetIndex() != null)
						indexator.StoreObject(description.GetIndex(), motionObject.id, image.Timestamp, ChannelId);
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, string.Format("Channel {0}: indexator {1} failed on a frame", ChannelId, indexator.GetType().GUID));
			}
		}
	}

	private List<MotionAnalysisScope> GetIndexators()
	{
		lock (_indexatorsSyncRoot)
		{
			if (_indexators != null)
				return _indexators;
			_indexators = new List<MotionAnalysisScope>();
			AnalysisInitializer.Initialize(false);
			foreach (var type in PluginFactory.GetDeviceRegistry().IndexatorTypes)
			{
				try
				{
					var indexator = (MotionAnalysisScope)Activator.CreateInstance(type);
					// The HOG engine is a stand-in that finds nobody, so the precise mode's motion classifier finds the people.
					indexator.SetParameters(new CascadeSettingsBase { ChannelId = ChannelId, IsPreciseMode = true });
					_indexators.Add(indexator);
				}
				catch (Exception ex)
				{
					ErrorLogger.LogException(ex, string.Format("Channel {0}: indexator {1} not started", ChannelId, type.FullName));
				}
			}
			return _indexators;
		}
	}

	private void ReleaseIndexators()
	{
		List<MotionAnalysisScope> indexators;
		lock (_indexatorsSyncRoot)
		{
			indexators = _indexators;
			_indexators = new List<MotionAnalysisScope>();
		}
		if (indexators == null)
			return;
		foreach (var indexator in indexators)
		{
			try
			{
				indexator.ReleaseSource();
				indexator.Shutdown();
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, string.Format("Channel {0}: indexator {1} failed to stop", ChannelId, indexator.GetType().GUID));
			}
		}
	}
}
