/*
 * Copies every FtpRequestParameters setting onto a new FtpWebRequest, and the caller sends it with
 * GetResponse and disposes the response.
 */
using System.Net;

public class FtpWebRequestHelper
{
	public static FtpWebRequest CreateRequest(FtpRequestParameters parameters)
	{
		var request = (FtpWebRequest)WebRequest.Create(parameters.Uri);
		request.Credentials = parameters.Credentials;
		request.Method = parameters.Method;
		request.UseBinary = parameters.UseBinary;
		request.EnableSsl = parameters.EnableSsl;
		request.UsePassive = parameters.UsePassive;
		request.KeepAlive = parameters.KeepAlive;
		request.Timeout = parameters.Timeout;
		request.ReadWriteTimeout = parameters.ReadWriteTimeout;
		return request;
	}
}
