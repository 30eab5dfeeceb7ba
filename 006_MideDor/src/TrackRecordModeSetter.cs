/*
 * Sets a channel's track recording mode. It fetches the track's XML with a GET, writes the mode
 * name into each ScheduleAction, and PUTs the whole document back to the same address. Both
 * requests share the connection parameters and one CameraWebClient.
 */
using MideDor.DevCon.CALLEVEL.DVR.DVR_1671.Archive;

class TrackRecordModeSetter
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
    /// <summary>
    /// Indexed by the integer value of RecordMode, so this order must match the enum; a value
    /// outside 0–4 throws IndexOutOfRangeException.
    /// </summary>
    private readonly string[] recordModeNames = { "CMR", "EDR", "ALARM", "MOTION", "ALARMANDMOTION" };
    private readonly CameraWebClient webClient = new CameraWebClient();

    public TrackRecordModeSetter(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    private string GetRecordModeName(RecordMode b)
    {
        return recordModeNames[(int) b];
    }

    public void SetTrackRecordMode(RecordMode b)
    {
        // Channel 2 gives /PSIA/ContentMgmt/record/track/201.
        string address = string.Format("/PSIA/ContentMgmt/record/track/{0}01", _conParams.ChannelNum);
        var doc = LoadTrackDocument(address);
        ApplyRecordMode(b, doc);

        var requestString = new PsiaRequest(_conParams, address);
        var responseString = new RequestBody(doc.ToString());

        HttpRequester.ExecutePutRequest(webClient, requestString, responseString);
    }

    private void ApplyRecordMode(RecordMode b, System.Xml.Linq.XDocument c)
    {
        System.Xml.Linq.XNamespace ns = c.Root.GetDefaultNamespace();
        // Names are built in the root's default namespace so they match the device's elements;
        // with no ScheduleAction the document goes back unchanged.
        foreach (var e in c.Root.Descendants(ns + "ScheduleAction"))
        {
            // A ScheduleAction without an Actions child causes a NullReferenceException;
            // SetElementValue adds ActionRecordingMode if it is missing.
            e.Element(ns + "Actions").SetElementValue(ns + "ActionRecordingMode", GetRecordModeName(b));
        }
    }

    private System.Xml.Linq.XDocument LoadTrackDocument(string b)
    {
        string s = HttpRequester.ExecuteGetRequest(webClient, _conParams, b);
        // A reply that is not well-formed XML throws XmlException.
        return System.Xml.Linq.XDocument.Parse(s);
    }
}
