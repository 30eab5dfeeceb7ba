using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A camera sub-stream read from an HTTP response: OpenStream requests ContentBase (set by the
/// subclass before it calls the base) with the camera's credentials and leaves the response body in
/// networkStream for PlaybackLoop.
/// </summary>
public abstract class AudioFrameReceiverBase : LegacyFrameProvider
{
    protected string Path;
    protected string ContentBase;
    protected Stream networkStream;
    private WebResponse response;

    protected AudioFrameReceiverBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    // The access code and path hooks of the sub-streams that build their request from them (the Aviosys MJPEG and
    // MPEG-4 ones); a stream that sets ContentBase itself (AudioReceiver) leaves them.
    protected virtual string GetAccessCode()
    {
        return null;
    }

    protected virtual string GetStreamPath()
    {
        return null;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Every open starts a new stream whose frames count from zero.
        sessionId = Guid.NewGuid();
        startTicks = 0;
        // Only the previous response is closed here: a subclass's ClearSources is its stream's stop (AudioReceiver
        // mutes the camera there), which an open must not run.
        CloseResponse();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ContentBase);
        request.Credentials = credentials;
        request.KeepAlive = false;
        response = request.GetResponse();
        networkStream = response.GetResponseStream();
        return true;
    }

    protected override void ClearSources()
    {
        CloseResponse();
    }

    private void CloseResponse()
    {
        WebResponse r = response;
        response = null;
        networkStream = null;
        if (r != null)
        {
            r.Close();
        }
    }
}
