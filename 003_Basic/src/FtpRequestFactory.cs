/*
 * Copies every setting of an FtpRequestParameters onto a new FtpWebRequest for its URI.
 * WebRequest.Create returns an FtpWebRequest for ftp URIs, which the cast relies on. The request
 * is returned unsent, so callers call GetResponse and dispose the result.
 */
using System.Net;


public class FtpRequestFactory
{
    public static FtpWebRequest CreateRequest(FtpRequestParameters ftpWebRequestInfo)
    {
        FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(ftpWebRequestInfo.Uri);
        ftpWebRequest.Credentials = ftpWebRequestInfo.Credentials;
        ftpWebRequest.Method = ftpWebRequestInfo.Method;
        ftpWebRequest.UseBinary = ftpWebRequestInfo.UseBinary;
        ftpWebRequest.EnableSsl = ftpWebRequestInfo.EnableSsl;
        ftpWebRequest.UsePassive = ftpWebRequestInfo.UsePassive;
        ftpWebRequest.KeepAlive = ftpWebRequestInfo.KeepAlive;
        ftpWebRequest.Timeout = ftpWebRequestInfo.Timeout;
        ftpWebRequest.ReadWriteTimeout = ftpWebRequestInfo.ReadWriteTimeout;
        return ftpWebRequest;
    }
}
