/// <summary>
/// Routes output-state requests for a recorder channel. Codes 1000 to 1004 of the private
/// RecordModeChangeCommand enum each switch the channel's archive recording mode through a new
/// ArchiveRecordModeSetter built from the same connection parameters. Any other code, together with
/// the session handle, goes to the IoPortControl base unchanged: 1003 selects
/// MotionDetectedRecordMode, while 7 is passed to the base. The setter is built before the switch,
/// so one is made even for codes that fall through to the base. There is no catch here, so an
/// exception from the setter's schedule read or write propagates to the caller.
/// </summary>
internal class AnalogRecordModeController : IoPortControl
{
    public AnalogRecordModeController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {   
    }

    public override void SetOutputState(int requestTypeAsInt, int sessionHandle)
    {
        var sensorsController = new ArchiveRecordModeSetter(ConParams);
        switch ((RecordModeChangeCommand) requestTypeAsInt)
        {
            case RecordModeChangeCommand.AlarmDetectedRecordMode:
                sensorsController.ApplyRecordMode(
                    MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode.AlarmDetectedRecordMode
                    );
                break;
            case RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode:
                sensorsController.ApplyRecordMode(
                    MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode.AlarmAndMotionDetectedRecordMode
                    );
                break;
            case RecordModeChangeCommand.EventDetectedRecordMode:
                sensorsController.ApplyRecordMode(
                    MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode.EventDetectedRecordMode
                    );
                break;
            case RecordModeChangeCommand.MotionDetectedRecordMode:
                sensorsController.ApplyRecordMode(
                    MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode.MotionDetectedRecordMode
                    );
                break;
            case RecordModeChangeCommand.ContiniousRecordMode:
                sensorsController.ApplyRecordMode(
                    MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode.ContiniousRecordMode
                    );
                break;
            default:
                base.SetOutputState(requestTypeAsInt, sessionHandle);
                break;
        }
    }

    private enum RecordModeChangeCommand
    {
        AlarmDetectedRecordMode = 1000,
        AlarmAndMotionDetectedRecordMode = 1001,
        EventDetectedRecordMode = 1002,
        MotionDetectedRecordMode = 1003,
        ContiniousRecordMode = 1004
    }
}
