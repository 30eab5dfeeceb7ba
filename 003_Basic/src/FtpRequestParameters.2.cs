/*
 * Holds the settings for one FTP request, and FtpWebRequestHelper copies them onto an
 * FtpWebRequest. Both constructors set the credentials from the login and password, set the method
 * and set both timeouts to 15 seconds. They then build the URI from the host and the port stored
 * under key 21, and the second constructor appends a file name.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;

public class FtpRequestParameters
{
	private string _url;
	private string _method;
	private int _timeout;
	private int _readWriteTimeout;
	private NetworkCredential _credentials;
	public bool EnableSsl;
	public string Uri
	{
		get { return _url; }
		private set { _url = value; }

	}

	public string Method
	{
		get { return _method; }
		private set { _method = value; }
	}

	public int Timeout
	{
		get { return _timeout; }
		set { _timeout = value; }
	}

	public int ReadWriteTimeout
	{
		get { return _readWriteTimeout; }
		set { _readWriteTimeout = value; }
	}

	public NetworkCredential Credentials
	{
		get { return _credentials; }
		set { _credentials = value; }
	}

	public bool UsePassive = true;
	public bool UseBinary = true;
	public bool KeepAlive = true;

	public FtpRequestParameters(ConnectionParameters conParams, string method)
	{
		SetCreationParametrs(conParams, method);
		Uri = FtpUrlHelper.BuildFtpUrl( conParams.Address, conParams.ExternalNetworkPortStorage[FtpUrlHelper.DefaultPort].PortValue);
	}

	public FtpRequestParameters(ConnectionParameters conParams, string filename, string method)
	{
		SetCreationParametrs(conParams, method);
		Uri = FtpUrlHelper.BuildFtpUrl( conParams.Address, conParams.ExternalNetworkPortStorage[FtpUrlHelper.DefaultPort].PortValue) + "/" + filename;
	}

	private void SetCreationParametrs(ConnectionParameters conParams, string method)
	{
		Credentials = new NetworkCredential(conParams.Login, conParams.Password);
		// Both values are in milliseconds, as FtpWebRequest expects.
		Timeout = 15000;
		ReadWriteTimeout = 15000;
		Method = method;
	}
}
