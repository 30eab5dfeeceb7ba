/*
 * Lists and sizes files on an FTP server using the connection's address, external FTP port and
 * login. Each call builds FtpRequestParameters, switches it to active mode, and lets
 * FtpRequestFactory turn it into an FtpWebRequest. The response is read and disposed within the
 * same call.
 */
using System.IO;
using System.Net;
using System.Collections.Generic;

using Gardalor.RealTimeFrameProviding;


public class FtpFileClient
{
    private readonly ConnectionParameters _connectionParameters;

    public FtpFileClient(ConnectionParameters conParams)
    {
        _connectionParameters = conParams;
    }

    public List<string> ListFiles()
    {
        List<string> archiveNames = new List<string>();

        // NLST with no file name targets the base URL and replies with one name per line.
        FtpRequestParameters ftpWebRequestInfo = new FtpRequestParameters(_connectionParameters, "NLST");
        ftpWebRequestInfo.UsePassive = false;
        
        using (FtpWebResponse response = (FtpWebResponse)FtpRequestFactory.CreateRequest(ftpWebRequestInfo).GetResponse())
        {
            using (var responseStream = response.GetResponseStream())
            {
                // A missing response stream yields an empty list rather than an exception.
                if (responseStream != null)
                {
                    using (var reader = new StreamReader(responseStream, true))
                    {
                        while (!reader.EndOfStream)
                        {
                            archiveNames.Add(reader.ReadLine());
                        }
                    }
                }
            }
        }

        return archiveNames;
    }

    public int GetFileSize(string FileName)
    {
        FtpRequestParameters ftpWebRequestInfo = new FtpRequestParameters(_connectionParameters, FileName, "SIZE");
        ftpWebRequestInfo.UsePassive = false;

        using (FtpWebResponse response = (FtpWebResponse)FtpRequestFactory.CreateRequest(ftpWebRequestInfo).GetResponse())
        {
            return (int)(response.ContentLength);
        }
    }
}
