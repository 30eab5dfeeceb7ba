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

    protected abstract string GetAccessCode();

    protected abstract string GetStreamPath();

    protected override bool OpenStream(CancellationToken token)
    {
        // Every open starts a new stream whose frames count from zero.
        sessionId = Guid.NewGuid();
        startTicks = 0;
        ClearSources();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ContentBase);
        request.Credentials = credentials;
        request.KeepAlive = false;
        response = request.GetResponse();
        networkStream = response.GetResponseStream();
        return true;
    }

    protected override void ClearSources()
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
