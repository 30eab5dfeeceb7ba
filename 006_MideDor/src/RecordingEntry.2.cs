/*
 * Holds a recording's search information together with its token string.
 */
using MideDor.OnvifRecordingSearch;

internal class RecordingEntry
{
    public RecordingInformation RecordingInfo { get; set; }

    public string Token { get; set; }
}
