/*
 * Maps record-mode command codes 1000 to 1004 onto RecordMode values and applies each through a
 * new RecordModeScheduler. Any other code goes to the base class handler.
 */
using Gardalor.RealTimeFrameProviding;

class RecordModeChanger : IsapiBase
{
    #region Nested
    /// <summary>
    /// These values are the accepted commandCode numbers; the switch maps them to RecordMode by
    /// name, not by numeric value.
    /// </summary>
    enum RecordModeChangeCommand
    {
        AlarmDetectedRecordMode = 1000,
        AlarmAndMotionDetectedRecordMode = 1001,
        EventDetectedRecordMode = 1002,
        MotionDetectedRecordMode = 1003,
        ContiniousRecordMode = 1004
    }
    #endregion


    public RecordModeChanger(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void SetRecordMode(int commandCode, int arg)
    {
        // A scheduler is created on every call, even when the code falls through to the base
        // class.
        var recordModeScheduler = new RecordModeScheduler(ConParams);
        switch (commandCode)
        {
            case (int)RecordModeChangeCommand.AlarmDetectedRecordMode:
                recordModeScheduler.SetRecordMode(RecordMode.AlarmDetectedRecordMode);
                break;
            case (int)RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode:
                recordModeScheduler.SetRecordMode(RecordMode.AlarmAndMotionDetectedRecordMode);
                break;
            case (int)RecordModeChangeCommand.EventDetectedRecordMode:
                recordModeScheduler.SetRecordMode(RecordMode.EventDetectedRecordMode);
                break;
            case (int)RecordModeChangeCommand.MotionDetectedRecordMode:
                recordModeScheduler.SetRecordMode(RecordMode.MotionDetectedRecordMode);
                break;
            case (int)RecordModeChangeCommand.ContiniousRecordMode:
                recordModeScheduler.SetRecordMode(RecordMode.ContiniousRecordMode);
                break;
            default:
                // arg is used only on this path.
                base.SetRecordMode(commandCode, arg);
                break;
        }
    }

}
