/*
 * Changes one recorder channel's recording mode by rewriting its PSIA record schedule.
 * ApplyRecordMode GETs the schedule XML of the channel's track and sets ActionRecordingMode in
 * every ScheduleAction to the mode's name. It then POSTs the whole document back to the same URI.
 * The rest of the schedule is sent back as it was read, so only the mode changes.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Streams;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils;

internal class ArchiveRecordModeSetter
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;

    /// <summary>
    /// These names are indexed by the integer value of RecordMode, so their order must match that
    /// enum's values.
    /// </summary>
    private readonly string[] _recordModeNames =
        {
            "CMR",
            "EDR",
            "ALARM",
            "MOTION",
            "ALARMANDMOTION"
        };

    private readonly HttpRequester _executor = new HttpRequester();

    public ArchiveRecordModeSetter(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    private string _getRecordModeName(MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode recordMode)
    {
        return _recordModeNames[(int) recordMode];
    }

    public void ApplyRecordMode(MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode recordMode)
    {
        // The track id is the channel number followed by 01, so channel 2 gives
        // /PSIA/ContentMgmt/record/track/201.
        string wholeScheduleRecordModeUri = string.Format(
            "/PSIA/ContentMgmt/record/track/{0}01",
            _conParams.ChannelNum);

        var doc = _getRecordModeSchedule(wholeScheduleRecordModeUri);
        _reconcileRecordMode(recordMode, doc);

        var params1 = new RequestSettings(_conParams, wholeScheduleRecordModeUri);
        var params2 = new RequestBody(doc.ToString());
        CameraCommandSender.SendPostRequest(_executor, params1, params2);
    }

    private void _reconcileRecordMode(MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive.RecordMode recordMode, System.Xml.Linq.XDocument doc)
    {
        var defaultNamespace = doc.Root.GetDefaultNamespace();
        foreach (var scheduleAction in doc.Root.Descendants(defaultNamespace + "ScheduleAction"))
        {
            // Element returns null for a ScheduleAction without Actions, which makes this call
            // throw; SetElementValue adds ActionRecordingMode when it is missing.
            scheduleAction.Element(defaultNamespace + "Actions").
                SetElementValue(defaultNamespace + "ActionRecordingMode", _getRecordModeName(recordMode));
        }
    }

    private System.Xml.Linq.XDocument _getRecordModeSchedule(string recordModeUri)
    {
        var output = CameraCommandSender.ExecuteGetRequest(_executor, _conParams, recordModeUri);
        return System.Xml.Linq.XDocument.Parse(output);
    }
}
