/*
 * Converts a channel's analysis settings between the stored SecChannel and ChannelBindings and the
 * REST RestAnalyzeSettings object. ToRestAnalyzeSettings reads every field; the injected mapper
 * supplies the motion-detector block and this class builds the interactive-search block.
 * ModifySecChannel applies a partial update: a nullable REST field changes the channel only when
 * it is set. Some fields are linked, and steps run in a fixed order, so a later step can undo an
 * earlier one. For example, MotionDetectorEnabled=false with IndexatorEnabled=true ends with both
 * enabled, because interactive search is applied after the motion-detector flag.
 */
using System;
using System.Linq;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using FaceDetector.Common;

public class AnalyzeSettingsConverter
{
	private readonly MotionDetectorSettingsMapper _restMotionDetectorSettingsConverter;

	public AnalyzeSettingsConverter(MotionDetectorSettingsMapper restMotionDetectorSettingsConverter)
	{
		_restMotionDetectorSettingsConverter = restMotionDetectorSettingsConverter;
	}
	
	/// <summary>
	/// IsUseRemoteVideoAnalyticsServer is true only when the bound server id equals the template
	/// id; any other id, including Guid.Empty, reads as false.
	/// </summary>
	public RestAnalyzeSettings ToRestAnalyzeSettings(SecChannel secChannel, ChannelBindings channelBindings)
	{
		var serverId = channelBindings.VideoAnalyticsServerId;

		var restAnalyzeSettings = new RestAnalyzeSettings
		{
			MotionDetectorEnabled = secChannel.IsMotionDetectorEnabled,
			MotionDetectorSettings = _restMotionDetectorSettingsConverter.ToRestMotionDetectorSettings(secChannel),
			AnalyzeStreamType = secChannel.AnalyseStreamType,
			FaceDetectorEnabled = secChannel.IsFaceDetectorEnabled,
			FaceDetectorMode = (FdModes)secChannel.LegacyFaceDetectorMode,
			InteractiveSearchEnabled = secChannel.IsInteractiveSearchEnabled,
			InteractiveSearchSettings = CreateRestInteractiveSearchSettings(secChannel),
			IsUseRemoteVideoAnalyticsServer = serverId == VideoAnalyticsServerIds.CVideoAnalyticsServerTemplateId,
		};

		return restAnalyzeSettings;
	}

	/// <summary>
	/// When isStreamSettingsSpecified is true, AnalyzeStreamType from the request is ignored and
	/// the current stream type is kept.
	/// </summary>
	public void ModifySecChannel(SecChannel secChannel, ChannelBindings channelBindings,
		RestAnalyzeSettings restAnalyzeSettings, bool isStreamSettingsSpecified)
	{
		if (restAnalyzeSettings.MotionDetectorEnabled != null)
		{
			secChannel.IsMotionDetectorEnabled = restAnalyzeSettings.MotionDetectorEnabled.Value;

			// Turning the motion detector off also turns the indexer off and drops that analyst's
			// settings and attachment, so no indexing stays configured without motion detection.
			if (!secChannel.IsMotionDetectorEnabled)
			{
				secChannel.IsIndexatorEnabled = false;

				var interactiveFindObjectsAnalystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
				secChannel.AnalystsSettings.Remove(interactiveFindObjectsAnalystId);
				secChannel.AttachedAnalysts.Remove(interactiveFindObjectsAnalystId);
			}
		}

		if (restAnalyzeSettings.MotionDetectorSettings != null)
		{
			_restMotionDetectorSettingsConverter.ModifySecChannel(secChannel, restAnalyzeSettings.MotionDetectorSettings);
		}

		if (!isStreamSettingsSpecified && restAnalyzeSettings.AnalyzeStreamType != null)
		{
			secChannel.AnalyseStreamType = restAnalyzeSettings.AnalyzeStreamType.Value;
		}


		if (restAnalyzeSettings.InteractiveSearchSettings != null)
		{
			ModifySecChannel(secChannel, restAnalyzeSettings.InteractiveSearchSettings);
		}

		// The remote-server binding changes only in service mode. True binds the template id,
		// false binds Guid.Empty, and null leaves the binding as it is.
		if (ArchiveFlags.IsServiceMode() && restAnalyzeSettings.IsUseRemoteVideoAnalyticsServer != null)
		{
			var videoAnalyticsServerId = 
				restAnalyzeSettings.IsUseRemoteVideoAnalyticsServer == true
					? VideoAnalyticsServerIds.CVideoAnalyticsServerTemplateId
					: Guid.Empty;

			channelBindings.VideoAnalyticsServerId = videoAnalyticsServerId;
		}
	}

	/// <summary>
	/// Each size bound must lie in the closed range 0 to 1, so both 0 and 1 are accepted. The
	/// checks run in order and throw on the first bad value, and bounds checked before it are
	/// already written. For example, MaxObjWidth=0.5 with MaxObjHeight=1.2 stores the width and
	/// then throws.
	/// </summary>
	private void ModifySecChannel(SecChannel secChannel, RestInteractiveSearchSettings settings)
	{
		if (settings.IndexatorEnabled != null)
		{
			secChannel.IsIndexatorEnabled = settings.IndexatorEnabled.Value;

			// Enabling the indexer forces the motion detector on. Disabling the indexer leaves the
			// motion detector unchanged.
			if (secChannel.IsIndexatorEnabled)
			{
				secChannel.IsMotionDetectorEnabled = true;
			}
		}

		if (settings.IndexatorMaxObjWidth != null)
		{
			var indexatorMaxObjWidth = settings.IndexatorMaxObjWidth.Value;

			if (indexatorMaxObjWidth < 0 || indexatorMaxObjWidth > 1)
			{
				throw new RestParsingException("value of indexatorMaxObjWidth should be in interval from 0 to 1");
			}

			secChannel.MaxIxObjWidth = indexatorMaxObjWidth;
		}

		if (settings.IndexatorMaxObjHeight != null)
		{
			var indexatorMaxObjHeight = settings.IndexatorMaxObjHeight.Value;

			if (indexatorMaxObjHeight < 0 || indexatorMaxObjHeight > 1)
			{
				throw new RestParsingException("value of indexatorMaxObjHeight should be in interval from 0 to 1");
			}

			secChannel.MaxIxObjHeight = indexatorMaxObjHeight;
		}

		if (settings.IndexatorMinObjWidth != null)
		{
			var indexatorMinObjWidth = settings.IndexatorMinObjWidth.Value;

			if (indexatorMinObjWidth < 0 || indexatorMinObjWidth > 1)
			{
				throw new RestParsingException("value of indexatorMinObjWidth should be in interval from 0 to 1");
			}

			secChannel.MinIxObjWidth = indexatorMinObjWidth;
		}

		if (settings.IndexatorMinObjHeight != null)
		{
			var indexatorMinObjHeight = settings.IndexatorMinObjHeight.Value;

			if (indexatorMinObjHeight < 0 || indexatorMinObjHeight > 1)
			{
				throw new RestParsingException("value of indexatorMinObjHeight should be in interval from 0 to 1");
			}

			secChannel.MinIxObjHeight = indexatorMinObjHeight;
		}
	}

	/// <summary>
	/// IndexatorProportionsEnabled is always reported as false, and ModifySecChannel never reads it
	/// back.
	/// </summary>
	private RestInteractiveSearchSettings CreateRestInteractiveSearchSettings(SecChannel secChannel)
	{
		return new RestInteractiveSearchSettings
		{
			IndexatorEnabled = secChannel.IsIndexatorEnabled,
			IndexatorProportionsEnabled = false,
			IndexatorMinObjWidth = secChannel.MinIxObjWidth,
			IndexatorMinObjHeight = secChannel.MinIxObjHeight,
			IndexatorMaxObjWidth = secChannel.MaxIxObjWidth,
			IndexatorMaxObjHeight = secChannel.MaxIxObjHeight
		};
	}
}
