/*
 * Switches a channel's recording mode by setting a digital output on its camera service.
 * CanExecute checks that the channel exists and is enabled and that the user's group may manage
 * recording. It then maps the RecordingMode text, ignoring case, to an output number stored in
 * RecordingCommand. ExecuteCommand sets that output to 1, so CanExecute must succeed first.
 */
using ConfigStorage.RequestProcessors;
using Gardalor;
using Gardalor.ClientServer;

public class RecordingModeCommand : RealTimeChannelProcessorBase
{
	public System.Guid ChannelId = System.Guid.Empty;
    public string RecordingMode = null;
    
	public RecordingModeCommand(CommandContext context) : base(context)
	{
	}

    /// <summary>
    /// Each mode has its own output number, from 1000 to 1004.
    /// </summary>
    private enum RecordModeChangeCommand
    {
        AlarmDetectedRecordMode = 1000,
        AlarmAndMotionDetectedRecordMode = 1001,
        EventDetectedRecordMode = 1002,
        MotionDetectedRecordMode = 1003,
        ContiniousRecordMode = 1004
    }
    /// <summary>
    /// Assigned only by CanExecute; it stays 0 if CanExecute did not run or failed before the
    /// switch.
    /// </summary>
    int RecordingCommand;


	public override bool CanExecute()
	{
		if (ChannelId == System.Guid.Empty)
			return false;

		Gardalor.Config.SecChannel channel = ClientConfigProvider.CommonConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
			return false;

		if (!User.Group.CanManageRec)
			return false;
		
        // A null mode becomes empty and falls to the default branch; for example, "CMR" lowers to
        // "cmr" and selects 1004.
        switch ((RecordingMode ?? string.Empty).ToLowerInvariant())
        {
            case "edr": RecordingCommand = (int)RecordModeChangeCommand.EventDetectedRecordMode;
                break;
              
            case "cmr":   RecordingCommand = (int)RecordModeChangeCommand.ContiniousRecordMode;
                 break;
            case "alarm":   RecordingCommand = (int)RecordModeChangeCommand.AlarmDetectedRecordMode; 
                break;
            case "motion": RecordingCommand = (int)RecordModeChangeCommand.MotionDetectedRecordMode; 
                break;
            case "alarmandmotion":RecordingCommand = (int)RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode; 
                break;
            default:
                return false;
        }
		return true;
	}
	
	public override object ExecuteCommand()
	{		
        GetRealTimeCameraChannel(ChannelId).CameraService.GetDigitalOutputsController().SetOutput(RecordingCommand, 1);
	    return null;
	}
}
