/*
 * Reads the parts of the device alert stream and, only when the connection parameters enable the
 * built-in analyst, decodes each JSON part as UTF-8 text and passes it to an access control event
 * listener. The listener's events go to SendCameraBuiltInAnalystEvent, which is attached when the
 * stream opens and detached when sources are cleared.
 */
using System;
using System.Collections.Generic;

using Basic;
using Basic.Code;
using Basic.ComponentModel;
using Basic.Data;
using Basic.Device.Analysts;
using Basic.Diagnostics;
using Basic.Drawing;
using Basic.IO;
using Basic.StateManaging;
using Basic.Utility;

using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.FrameReceiving.Jpeg;
using Gardalor.RealTimeFrameProviding.EventReceiving.Macroscop;

// Joined: the ISAPI analyst stream (the alert stream read part by part) is the built IsapiAnalystSubstream.
using IsapiBuiltInAnalystStream = IsapiAnalystSubstream;


internal class BuiltInAnalystSubStream:IsapiBuiltInAnalystStream
{
    /// <summary>
    /// Read once in the constructor; when false, every chunk is dropped, but the stream is still
    /// opened.
    /// </summary>
    private readonly bool _isAnalystEnabled;
    private readonly AccessControlEventListener _eventListener = new AccessControlEventListener();

    public BuiltInAnalystSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,Gardalor.RealTimeFrameProviding.SubStreamParameters subParams):base(conParams,subParams) 
    {
        _isAnalystEnabled = ConParams.IsCameraBuiltInAnalystEnabled(AnalystGuids.AnalystId13);
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) 
    {
        _eventListener.AccessControlEvent += new Action<Basic.Device.Analysts.CameraBuiltInAnalystEvent>(SendCameraBuiltInAnalystEvent);
        return base.OpenStream(cancellationToken);
    }

    protected override void ClearSources() 
    {
        // A new delegate instance still detaches the one added in OpenStream, because delegate
        // equality compares the target and the method.
        _eventListener.AccessControlEvent -= new Action<Basic.Device.Analysts.CameraBuiltInAnalystEvent>(SendCameraBuiltInAnalystEvent);
        base.ClearSources();
    }

    protected override void ProcessChunk(ByteDataChunk payload,string contentType,Dictionary<string,string> headers)
    {
        if(_isAnalystEnabled == false) 
        {
            return;
        }

        // The match is a case-sensitive substring test, so "application/json" passes but
        // "application/JSON" is dropped.
        if(contentType.Contains("json") == false) 
        {
            return;
        }

        // Only the chunk's slice, Length bytes from BeginOffset, is decoded, not the whole buffer.
        string json = System.Text.Encoding.UTF8.GetString(payload.Buffer,payload.BeginOffset,payload.Length);

        _eventListener.ProcessMessage(json);
    }
}
