/*
 * Sends CGI GET requests to a camera and returns each response body as a string. Every method
 * builds a CgiRequest2 from the stored connection parameters and a path, turns it into a
 * WebRequest through WebRequestFactory, and downloads it with one CgiWebClient. That client is
 * kept for the life of the object and reused by all calls.
 */
using MideDor.DevCon.Brinevan.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Helpers;
using System.Net;

public class BrinevanCgiClient
{
	private readonly ConnectionParameters _conParams;

	private readonly CgiWebClient _requestSender = new CgiWebClient();

	public BrinevanCgiClient(ConnectionParameters conParams)
	{
		this._conParams = conParams;
	}

	public string GetMotionDetect()
	{
		CgiRequest2 cgiRequest = new CgiRequest2(this._conParams, "/GetMotionDetect.cgi");
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(cgiRequest);
		string result = this._requestSender.DownloadString(webRequest, null, null, null);
		return result;
	}

	/// <summary>
	/// General form of the fixed-path methods; cgiPath is used as given.
	/// </summary>
	public string GetCgiResponse(string cgiPath)
	{
		CgiRequest2 cgiRequest = new CgiRequest2(this._conParams, cgiPath);
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(cgiRequest);
		string result = this._requestSender.DownloadString(webRequest, null, null, null);
		return result;
	}

	public string GetGpio()
	{
		CgiRequest2 cgiRequest = new CgiRequest2(this._conParams, "/GetGPIO.cgi");
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(cgiRequest);
		string result = this._requestSender.DownloadString(webRequest, null, null, null);
		return result;
	}

	public string SetGpio(string outputState)
	{
		// outputState is inserted unencoded as the query string; for example "Out1STA=1" gives
		// "/SetGPIO.cgi?Out1STA=1".
		CgiRequest2 cgiRequest = new CgiRequest2(this._conParams, string.Format("/SetGPIO.cgi?{0}", outputState));
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(cgiRequest);
		string result = this._requestSender.DownloadString(webRequest, null, null, null);
		return result;
	}
}
