/*
 * Holds a recording's information together with an endpoint string.
 */
using MideDor.OnvifRecordingSearch;

class RecordingEntry
{
    public RecordingInformation RecordingInformation { get; set; }
    public string Endpoint { get; set; }
}
