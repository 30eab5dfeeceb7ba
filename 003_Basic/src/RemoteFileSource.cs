/*
 * Fetches a remote file with an HTTP GET request built once in the constructor. GetStream returns
 * the response body, and ContentLength reads the length reported by the response.
 */
using System.IO;
using System.Net;

public class RemoteFileSource : Basic.IStreamProvider
{
    private readonly System.Net.WebRequest request;

    public long ContentLength
    {
        get
        {
            // Each read calls GetResponse on the same request object that GetStream uses.
            return request.GetResponse().ContentLength;
        }
    }

    public RemoteFileSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, string fileUri)
    {
        var action = new RequestSettings(conParam, fileUri);

        request = WebRequestFactory.CreateGetRequest(action);
    }

    public RemoteFileSource(RequestSettings parameters)
    {
        request  = WebRequestFactory.CreateGetRequest(parameters);
    }

    public Stream GetStream()
    {
        return request.GetResponse().GetResponseStream();
    }
}
