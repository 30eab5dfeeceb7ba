/*
 * Reads the camera's ISAPI alert stream over HTTP and turns XML parts into built-in intrusion
 * events. ProcessChunk skips any part whose content type lacks "xml", decodes the rest as UTF-8
 * and passes the text to IntrusionEventParser.TryParseEvent. Only messages that parse into an
 * event reach SendCameraBuiltInAnalystEvent.
 */
using System.Collections.Generic;        
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Events;

internal class IsapiIntrusionSubstream : HttpStreamProviderBase
{
    public IsapiIntrusionSubstream(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
        // The base buffer's Payload is set once, to the UTF-8 bytes of the literal "boundary",
        // before any chunk arrives.
        buffer
            .Payload =
            (System.Text.Encoding.UTF8.GetBytes("boundary"));
    }

    protected override string GetMediaPath()
    {
        return "/ISAPI/Event/notification/alertStream";
    }

    protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // The match is case-sensitive, so "application/xml" and "text/xml" pass but "XML" does
        // not.
        bool isIntrusionData = contentType.Contains("xml");
        if (!isIntrusionData)
            return;
        
        string intrusionEventString = System.Text.Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        CameraBuiltInIntrusionDetectionEvent intrusionEvent;
        // Nothing here catches parser exceptions, so a malformed XML body or a non-integer
        // coordinate throws out of ProcessChunk.
        bool isSuccess = IntrusionEventParser.TryParseEvent(intrusionEventString, out intrusionEvent);
        if (isSuccess)
        {
            SendCameraBuiltInAnalystEvent(intrusionEvent);
        }
    }
}
