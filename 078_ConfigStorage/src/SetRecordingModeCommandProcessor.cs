/*
 * Switches a channel's recording mode by setting a digital output on its camera. CanExecute
 * requires a channel that exists in config and is not disabled, plus the CanManageRec group right.
 * It also maps the RecordingMode text to a numeric code stored in _recordingMode, so it must run
 * before ExecuteAuthorizedCommand. If it does not, the output used is 0. Execution sets the output
 * numbered by that code to 1.
 */
using System;

using ConfigStorage;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage;

public class SetRecordingModeCommandProcessor : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId = Guid.Empty;
    public string RecordingMode;

    public SetRecordingModeCommandProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }

    /// <summary>
    /// These values, from 1000 to 1004, are passed as the output number to SetOutput.
    /// </summary>
    private enum RecordModeChangeCommand
    {
        /// <summary>
        /// Тревожная запись.
        /// </summary>
        AlarmDetectedRecordMode = 1000,

        /// <summary>
        /// Сработал датчик движения и детектор тревог.
        /// </summary>
        AlarmAndMotionDetectedRecordMode = 1001,

        /// <summary>
        /// Запись по событию.
        /// </summary>
        EventDetectedRecordMode = 1002,

        /// <summary>
        /// Сработал датчик движения.
        /// </summary>
        MotionDetectedRecordMode = 1003,

        /// <summary>
        /// Постоянная запись.
        /// </summary>
        ContiniousRecordMode = 1004,
    }

    /// <summary>
    /// Filled only by CanExecute on success.
    /// </summary>
    private int _recordingMode;

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty)
        {
            return false;
        }
        var ch = this.CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(this.ChannelId);

        if (ch == null || ch.IsDisabled)
        {
            return false;
        }

        if (!this.User.Group.CanManageRec)
        {
            return false;
        }

        // Matching ignores case, so "CMR" becomes "cmr" and maps to 1004. A null or unknown mode
        // hits the default branch and is rejected.
        switch (this.RecordingMode?.ToLowerInvariant())
        {
            case "edr":
                this._recordingMode = (int)RecordModeChangeCommand.EventDetectedRecordMode;
                break;
            case "cmr":
                this._recordingMode = (int)RecordModeChangeCommand.ContiniousRecordMode;
                break;
            case "alarm":
                this._recordingMode = (int)RecordModeChangeCommand.AlarmDetectedRecordMode;
                break;
            case "motion":
                this._recordingMode = (int)RecordModeChangeCommand.MotionDetectedRecordMode;
                break;
            case "alarmandmotion":
                this._recordingMode = (int)RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode;
                break;
            default:
                return false;
        }

        return true;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        var src = request.GetRealTimeCameraChannel(ChannelId).CameraService.GetDigitalOutputsController();
        // The output numbered by the chosen mode is set to 1, for example output 1004 for
        // continuous recording.
        src.SetOutput(this._recordingMode, 1);

        return null;
    }
}
