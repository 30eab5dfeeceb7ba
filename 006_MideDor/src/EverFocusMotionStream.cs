/*
 * Reads a multipart motion-event stream from the device's eventdata CGI and reports motion through
 * the base class. OpenStream creates and initialises a detection helper wired to the base
 * OnMotionDetected and OnNoMotionDetected callbacks, then opens the HTTP stream. Each received
 * part is decoded as ASCII text and handed to the helper. ClearSources releases the helper after
 * the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.Detection;
using AlarmProviderBase = HttpStreamProviderBase;

internal class EverFocusMotionStream : AlarmProviderBase
{
    private EverFocus_EAN2350_DetectionHelper _detectionHelper;

    public EverFocusMotionStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion";
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // The helper is created before the base stream opens, so it already exists when
        // ProcessChunk starts receiving data.
        _detectionHelper = new EverFocus_EAN2350_DetectionHelper(conParams, new Action<System.Windows.Rect[]>(base.OnMotionDetected), new Action(base.OnNoMotionDetected));
        _detectionHelper.Initialize();
        return base.OpenStream(token);
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // Only the chunk's own slice of the buffer is decoded, starting at BeginOffset for Length
        // bytes.
        string data = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        _detectionHelper.ProcessDetectionData(data);
    }

    protected override TransportPattern CreateRtpParser()
    {
        // Parts are split on "-eventboundary".
        buffer.Payload = Encoding.ASCII.GetBytes("-eventboundary");
        return base.CreateRtpParser();
    }

    protected override void ClearSources()
    {
        // The base cleanup runs first and the helper is released afterwards. The null check makes
        // a second call harmless.
        base.ClearSources();
        if (_detectionHelper != null)
        {
            _detectionHelper.FreeResources();
            _detectionHelper = null;
        }
    }
}
