/*
 * Changes a channel's recording mode in three steps: fetch the track description XML, set the
 * recording mode in every schedule action, then PUT the whole document back to the same path. The
 * GET and the PUT share one HttpResponseReader.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Xml.Linq;

class RecordModeScheduler
{
    #region Constants
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Indexed by the integer value of RecordMode, so the order of entries must match that enum's
    /// numbering.
    /// </summary>
    private readonly string[] recordModeQueryStrings = {"CMR", "EDR", "ALARM", "MOTION", "ALARMANDMOTION"};
    #endregion
    private readonly HttpResponseReader _queryCountQueue = new HttpResponseReader();

    public RecordModeScheduler(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }
    /// <summary>
    /// Возвращает строковое обозначение режима записи, используемое регистратором
    /// в запросах
    /// </summary>
    private string GetRecordModeRequestString(RecordMode rm)
    {
        // A RecordMode value outside 0 to 4 throws IndexOutOfRangeException.
        return recordModeQueryStrings[(int) rm];
    }

    public void SetRecordMode(RecordMode rm)
    {
        // The track id is the channel number followed by 01; for example channel 3 gives
        // /PSIA/ContentMgmt/record/track/301.
        string trackString = String.Format("/PSIA/ContentMgmt/record/track/{0}01", _conParams.ChannelNum);

        var xDocument = RetriveTrackDescription(trackString);

        ChangeXValueInDescription(rm, xDocument);
        var request = new RequestSettings(_conParams, trackString);
        // The whole edited document becomes the PUT body, so settings other than the mode are sent
        // back unchanged.
        var headers = new RequestHeaders(xDocument.ToString());
        CgiRequestExecutor.ExecutePutRequest(_queryCountQueue, request, headers);
    }

    private void ChangeXValueInDescription(RecordMode rm, XDocument description)
    {
        var ns = description.Root.GetDefaultNamespace();

        // Descendants finds ScheduleAction elements at any depth.
        var scheduleActions = description.Root.Descendants(ns + "ScheduleAction");

        foreach (var scheduleAction in scheduleActions)
        {
            // Element returns null for an action with no Actions child, and the call then throws;
            // SetElementValue creates ActionRecordingMode if it is missing.
            scheduleAction.Element(ns + "Actions").SetElementValue(ns + "ActionRecordingMode", GetRecordModeRequestString(rm));
        }
    }

    private XDocument RetriveTrackDescription(string address)
    {
        string searchResultString = CgiRequestExecutor.ExecuteGetRequest(_queryCountQueue, _conParams, address);
        var xDocument = XDocument.Parse(searchResultString);
        return xDocument;
    }
}
