/*
 * Downloads one file over FTP with passive mode off: the constructor builds the request once, and
 * GetStream sends it and returns the response body.
 */
using System.IO;
using Gardalor.RealTimeFrameProviding;

public class FtpFileSource : Basic.IStreamProvider
{
    private readonly System.Net.WebRequest request;

    public FtpFileSource(ConnectionParameters conParam, string fileUri)
    {
        // Keeps only the text after the last slash, e.g. "dir/sub/clip.avi" gives "clip.avi"; a
        // URI without a slash is used whole.
        var fileName = fileUri.Substring(fileUri.LastIndexOf('/') + 1);
        var op = new FtpRequestParameters(conParam, fileName, System.Net.WebRequestMethods.Ftp.DownloadFile) { UsePassive = false };

        request = FtpRequestFactory.CreateRequest(op);
    }

    public Stream GetStream()
    {
        return ((System.Net.FtpWebResponse)request.GetResponse()).GetResponseStream();
    }
}
