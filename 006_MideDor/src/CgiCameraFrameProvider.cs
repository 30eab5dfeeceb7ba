/*
 * Finds where a camera serves its RTSP stream by asking its HTTP CGI pages, then lets the base
 * RTSP provider open that stream. OpenStream first queries the camera for the media profile path
 * that matches the requested codec, and then for the RTSP port. It stores both in fields that
 * GetMediaPath and GetTcpPort return. The static SetCameraSettings works on its own: it sends
 * apply requests that change resolution, frame rate and compression for the chosen stream type,
 * skipping each setting the parameters leave to the camera. Every CGI request is logged together
 * with its response.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Utils.Network;
using System.Net;
using System.Threading;



public class CgiCameraFrameProvider : RtspFrameProvider
{
	public CgiCameraFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
	{
		this.StreamOptions4.UseKeepAlive = true;
	}

	private string cameraHost;
	private int cameraPort;
	private string mediaPath;

	protected override int GetTcpPort() => this.cameraPort;

	protected override string GetMediaPath() => this.mediaPath;

	/// <summary>
	/// Returns false without calling the base when no media path or RTSP port is found, so the base
	/// never opens a stream from unset fields.
	/// </summary>
	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		if (!this.ResolveStreamSettings())
		{
			return false;
		}
		return base.OpenStream(cancellationToken);
	}

	/// <summary>
	/// Starts with the HTTP port from the address (80 if none), because both queries go to the web
	/// interface. The RTSP port then overwrites cameraPort, so the path query must run before the
	/// port query.
	/// </summary>
	private bool ResolveStreamSettings()
	{
		this.cameraHost = AddressParser.GetAddressPart(this.conParams.Address, AddressPart.IpAddress, this.conParams.Address);
		this.cameraPort = int.Parse(AddressParser.GetAddressPart(this.conParams.Address, AddressPart.Port, "80"));
		this.mediaPath = this.QueryMediaPath();
		if (string.IsNullOrEmpty(this.mediaPath))
		{
			return false;
		}
		this.cameraPort = this.QueryRtspPort();
		return this.cameraPort >= 0;
	}

	private string QueryMediaPath()
	{
		Uri uri = new Uri(string.Format("http://{0}:{1}{2}", this.cameraHost, this.cameraPort, "/home/monitoring.cgi"));
		CredentialCache credentialCache = new CredentialCache();
		credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", this.credentials);
		string[] response = CameraHttpClient3.GetLines(this.credentials, uri.AbsoluteUri);
		Logger.Log(string.Concat(new string[]
		{
			"Определение медиапути.",
			Environment.NewLine,
			"Запрос: ",
			uri.AbsoluteUri,
			Environment.NewLine,
			"Ответ: ",
			string.Join("\n", response)
		}));
		string codecName = "";
		if (this.subParams.StreamFormat == VideoStreamFormats.H264)
		{
			codecName = "H.264";
		}
		else if (this.subParams.StreamFormat == VideoStreamFormats.MJPEG)
		{
			codecName = "MJPEG";
		}
		else if (this.subParams.StreamFormat == VideoStreamFormats.MPEG4)
		{
			codecName = "MPEG4";
		}
		// Takes the first line that names both a profile and the wanted codec; the path uses the
		// bracketed number plus one, so profilename[2] gives /profile3/media.smp.
		foreach (string line in response)
		{
			if (line.Contains("profilename[") && line.Contains(codecName))
			{
				int profileIndex = int.Parse(ResponseParser.GetFieldValue(line, "profilename", new char[] { '[' }, new char[] { ']' }));
				return string.Format("/profile{0}/media.smp", ++profileIndex);
			}
		}
		// A null path makes ResolveStreamSettings return false.
		return null;
	}

	private int QueryRtspPort()
	{
		Uri uri = new Uri(string.Format("http://{0}:{1}{2}", this.cameraHost, this.cameraPort, "/cgi-bin/basic.cgi?msubmenu=ip&action=view"));
		CredentialCache credentialCache = new CredentialCache();
		credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", this.credentials);
		string[] response = CameraHttpClient3.GetLines(this.credentials, uri.AbsoluteUri);
		Logger.Log(string.Concat(new string[]
		{
			"Определение RTSP-порта.",
			Environment.NewLine,
			"Запрос: ",
			uri.AbsoluteUri,
			Environment.NewLine,
			"Ответ: ",
			string.Join("\n", response)
		}));
		
		// Uses the first line containing rtsp_port, reading the field between ':' and a space;
		// int.Parse throws if that text is not a number.
		foreach (string line in response)
		{
			if (line.Contains("rtsp_port"))
			{
				return int.Parse(ResponseParser.GetFieldValue(line, "rtsp_port", new char[] { ':' }, new char[] { ' ' }));
			}
		}
		// -1 tells ResolveStreamSettings that no port was found.
		return -1;
	}

	protected string GetSnapshotPath()
	{
		return null;
	}

	protected string GetAudioPath()
	{
		return null;
	}

	public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		NetworkCredential creds = new NetworkCredential(conParams.Login, conParams.Password);
		string host = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
		int port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		Uri uri = new Uri(string.Format("http://{0}:{1}{2}", host, port, "/cgi-bin/basic.cgi?msubmenu=ip&action=view"));

		CredentialCache credentialCache = new CredentialCache();
		credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", creds);
		string url;
		// This is resolved before any request, so an unsupported format throws before any camera
		// setting is changed.
		string streamType = GetStreamType(subParams);
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
			int xIndex = resolution.IndexOf("x");
			// The width is the text from index 3 up to the 'x' in the resolution code.
			int width = int.Parse(resolution.Substring(3, xIndex - 3));

			// Maps the width to the camera's size codes: 704 and up gives 0, 640 to 703 gives 1,
			// 352 to 639 gives 2, and 320 or less gives 3.
			if (width >= 704)
			{
				resolution = "0";
			}
			else if (width >= 640 && width < 704)
			{
				resolution = "1";
			}
			else if (width >= 352 && width < 640)
			{
				resolution = "2";
			}
			else if (width <= 320)
			{
				resolution = "3";
			}

			// Apply requests use conParams.Address as given, not the parsed host and port.
			url = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_resolution={1}", conParams.Address, resolution, streamType);

			var response = CameraHttpClient3.GetLines(creds, url);

			Logger.Log(string.Concat(new string[]
			{
				"Смена разрешения.",
				Environment.NewLine,
				"Запрос: ",
				url,
				Environment.NewLine,
				"Ответ: ",
				Environment.NewLine,
				string.Join("\n", response)
			}));
		}

		if (!subParams.IsUsingCamFrameRateSetting)
		{
			url = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_frate={1}", conParams.Address, subParams.LiveFrameRate, streamType);

			var response = CameraHttpClient3.GetLines(creds, url);

			Logger.Log(string.Concat(new string[]
			{
				"Смена фпс.",
				Environment.NewLine,
				"Запрос: ",
				url,
				Environment.NewLine,
				"Ответ: ",
				Environment.NewLine,
				string.Join("\n", response)
			}));
		}

		if (!subParams.IsUsingCamCompressionSetting)
		{
			// Integer division maps the level onto the camera's scale: level 0 gives 1, level 5
			// gives (10+95)/10 = 10, and level 10 gives 20.
			int compressionValue = (10 + 19 * subParams.CompressionLevel) / 10;

			url = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_compression={1}", conParams.Address, compressionValue, streamType);

			var response = CameraHttpClient3.GetLines(creds, url);

			Logger.Log(string.Concat(new string[]
			{
				"Смена компрессии.",
				Environment.NewLine,
				"Запрос: ",
				url,
				Environment.NewLine,
				"Ответ: ",
				Environment.NewLine,
				string.Join("\n", response)
			}));
		}
	}
	/// <summary>
	/// Gives the prefix of the camera's per-stream parameter names, as in h4_resolution.
	/// </summary>
	private static string GetStreamType(Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		switch (subParams.StreamFormat)
		{
			case VideoStreamFormats.H264:
				return "h4";
			case VideoStreamFormats.MPEG4:
				return "m4";
			case VideoStreamFormats.MJPEG:
				return "mp";
			default:
				throw new NotImplementedException("Stream format not supported");
		}
	}
}
