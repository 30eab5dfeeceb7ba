/*
 * Switches the recording mode of a channel's camera by setting one of its digital outputs.
 * CanExecute2 checks the channel and the group's recording right, then turns the RecordingMode
 * text into an output code kept in _recordModeCommand. Execute2 then sets that output to 1 on the
 * channel's camera service.
 */
using Gardalor.ServerFunctionality;
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Newtonsoft.Json;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
public class RecordingModeCommand : UserRequestProcessor
{
	public Guid ChannelId = Guid.Empty;

	public string RecordingMode;

	private int _recordModeCommand;

	public RecordingModeCommand(ICommonConfigReader commonConfigReader, VideoserverBehaviour videoserverBehaviour)
		: base(commonConfigReader, videoserverBehaviour)
	{
	}

	public override bool CanExecute2()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}
		SecChannel channel = CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
		{
			return false;
		}
		if (!User.Group.CanManageRec)
		{
			return false;
		}
		// The mode is lowered with the invariant culture first, so "Motion" and "MOTION" both map
		// to 1003. A null mode stays null and is rejected by the default case.
		switch (RecordingMode?.ToLowerInvariant())
		{
		case "edr":
			_recordModeCommand = (int)RecordModeChangeCommand.EventDetectedRecordMode;
			break;
		case "cmr":
			_recordModeCommand = (int)RecordModeChangeCommand.ContiniousRecordMode;
			break;
		case "alarm":
			_recordModeCommand = (int)RecordModeChangeCommand.AlarmDetectedRecordMode;
			break;
		case "motion":
			_recordModeCommand = (int)RecordModeChangeCommand.MotionDetectedRecordMode;
			break;
		case "alarmandmotion":
			_recordModeCommand = (int)RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode;
			break;
		default:
			return false;
		}
		return true;
	}

	protected override object Execute2(ChannelContext context)
	{
		context.GetRealTimeCameraChannel(ChannelId).CameraService.GetDigitalOutputsController().SetOutput(_recordModeCommand, 1);
		return null;
	}

	/// <summary>
	/// Each member's value is the code passed as the first argument to SetOutput.
	/// </summary>
	private enum RecordModeChangeCommand
	{
		AlarmDetectedRecordMode = 1000,
		AlarmAndMotionDetectedRecordMode = 1001,
		EventDetectedRecordMode = 1002,
		MotionDetectedRecordMode = 1003,
		ContiniousRecordMode = 1004
	}
}
