/*
 * Changes a channel's recording mode by reading, editing and writing back its PSIA record track.
 * It GETs the track XML and sets ActionRecordingMode under every ScheduleAction's Actions element
 * to the name of the requested mode. Then it PUTs the whole document back to the same path. A
 * failed GET or parse stops the call before anything is sent.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive;
using System.Xml.Linq;
using HttpRequestSender = CgiWebClient;
using PostRequestData = WebRequestData;

// Класс отвечает за изменение режима записи канала
internal class RecordModeWriter
{
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// These names are looked up by the integer value of RecordMode, so their order must follow
    /// that enum. A value outside 0 to 4 throws IndexOutOfRangeException.
    /// </summary>
    private readonly string[] _LimitsNames = new string[]{"CMR",
                                            "EDR",
                                            "ALARM",
                                            "MOTION",
                                            "ALARMANDMOTION"};

    private readonly HttpRequestSender _httpClient = new HttpRequestSender();

    public RecordModeWriter(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    private string GetLimitName(RecordMode mode)
    {
        return _LimitsNames[(int)mode];
    }

    // Функция изменения режима записи
    // записывает по адресу:
    // $"http://{deviceAddress}/PSIA/ContentMgmt/record/track/{channelId}01"
    public void SetRecordMode(RecordMode mode)
    {
        // The track id is the channel number followed by 01: channel 3 gives track 301, and
        // channel 12 gives 1201.
        var url = $"/PSIA/ContentMgmt/record/track/{_conParams.ChannelNum}01";
        var doc = GetTracksContent(url);
        ChangeRecodingModeInDocument(mode, doc);
        var secUrl = new CgiRequest2(_conParams, url);
        var userLevelContext = new PostRequestData(doc.ToString());
        // The whole edited document is sent back, so track settings other than the recording mode
        // go out exactly as they were read.
        HttpRequestHelper.ExecutePutRequest(_httpClient, secUrl, userLevelContext);
    }

    //Метод для изменения режима и записи режимов в документ
    private void ChangeRecodingModeInDocument(RecordMode mode, XDocument doc)
    {
        var defaultNamespace = doc.Root.GetDefaultNamespace();
        var actionElements = doc.Root.Descendants(defaultNamespace + "ScheduleAction");
        foreach (var element in actionElements)
        {
            // Throws if a ScheduleAction has no Actions child. The element is set in the
            // document's default namespace.
            element.Element(defaultNamespace + "Actions")
                   .SetElementValue(defaultNamespace + "ActionRecordingMode", GetLimitName(mode));
        }
    }

    private XDocument GetTracksContent(string url)
    {
        var responseString = HttpRequestHelper.ExecuteGetRequest(_httpClient, _conParams, url);
        // Parse throws on a response that is not well-formed XML.
        return XDocument.Parse(responseString);
    }
}
