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

	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		if (!this.ResolveStreamSettings())
		{
			return false;
		}
		return base.OpenStream(cancellationToken);
	}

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
		string text = "";
		if (this.subParams.StreamFormat == VideoStreamFormats.H264)
		{
			text = "H.264";
		}
		else if (this.subParams.StreamFormat == VideoStreamFormats.MJPEG)
		{
			text = "MJPEG";
		}
		else if (this.subParams.StreamFormat == VideoStreamFormats.MPEG4)
		{
			text = "MPEG4";
		}
		foreach (string text2 in response)
		{
			if (text2.Contains("profilename[") && text2.Contains(text))
			{
				int num = int.Parse(ResponseParser.GetFieldValue(text2, "profilename", new char[] { '[' }, new char[] { ']' }));
				return string.Format("/profile{0}/media.smp", ++num);
			}
		}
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
		string[] array = response;
		
		foreach (string text in array)
		{
			if (text.Contains("rtsp_port"))
			{
				string text2 = ResponseParser.GetFieldValue(text, "rtsp_port", new char[] { ':' }, new char[] { ' ' });
				return int.Parse(text2);
			}
		}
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
		string text = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
		int num = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		Uri uri = new Uri(string.Format("http://{0}:{1}{2}", text, num, "/cgi-bin/basic.cgi?msubmenu=ip&action=view"));

		CredentialCache credentialCache = new CredentialCache();
		credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", creds);
		string url;
		string streamType = GetStreamType(subParams);
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string text2 = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
			int num2 = text2.IndexOf("x");
			int num3 = int.Parse(text2.Substring(3, num2 - 3));

			if (num3 >= 704)
			{
				text2 = "0";
			}
			else if (num3 >= 640 && num3 < 704)
			{
				text2 = "1";
			}
			else if (num3 >= 352 && num3 < 640)
			{
				text2 = "2";
			}
			else if (num3 <= 320)
			{
				text2 = "3";
			}

			url = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_resolution={1}", conParams.Address, text2, streamType);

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
			int num5 = (10 + 19 * subParams.CompressionLevel) / 10;

			url = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_compression={1}", conParams.Address, num5, streamType);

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
