namespace MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive
{
    /// <summary>
    /// A PSIA recorder's record mode (006 ArchiveRecordModeSetter names it here; RecordModeWriter and its sisters): the value
    /// indexes their names of the mode, "CMR", "EDR", "ALARM", "MOTION", "ALARMANDMOTION", in that order.
    /// </summary>
    public enum RecordMode
    {
        ContiniousRecordMode,
        EventDetectedRecordMode,
        AlarmDetectedRecordMode,
        MotionDetectedRecordMode,
        AlarmAndMotionDetectedRecordMode,
    }
}
