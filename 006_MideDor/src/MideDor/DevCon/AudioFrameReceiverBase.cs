using System;
using System.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A camera sub-stream read from an HTTP response: OpenConnection requests ContentBase (set by the
/// subclass before it calls the base) with the camera's credentials and leaves the response body in
/// networkStream for ReadFrames.
/// </summary>
public abstract class AudioFrameReceiverBase : FrameProviderBase2
{
    protected string Path;
    protected string ContentBase;
    protected Stream networkStream;
    private WebResponse response;

    protected AudioFrameReceiverBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenConnection()
    {
        // Every open starts a new stream whose frames count from zero.
        StreamId = Guid.NewGuid();
        FrameIndex = 0;
        CloseConnection();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ContentBase);
        request.Credentials = CameraCredentials;
        request.KeepAlive = false;
        response = request.GetResponse();
        networkStream = response.GetResponseStream();
        return true;
    }

    protected override void CloseConnection()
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
