/*
 * Turns the configured address into a host, a port and a GetStream.cgi URL before handing off to
 * the H264 base start. The Main stream type selects video channel 0 and Extra selects channel 1;
 * any other type makes the start return false. The static SetCameraSettings is separate from
 * streaming: it sends up to two SetMultimedia.cgi requests to the camera with the login and
 * password, one for resolution and one for frame rate. Each request is skipped when the sub-stream
 * says to keep the camera's own value, and every request sent is logged with its response.
 */
using System;
using Basic.Utils.Network;
using Basic.Data;
using System.Net;
using System.Threading;



using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.IO.Compression;
using System.Net.Sockets;

using System.Diagnostics.PerformanceData;

using System.Security.Cryptography;
using System.Windows;

public class H264StreamCamera : H264StreamBase4
	{
		public H264StreamCamera(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			
		}
		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
		{
			ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			// The port text defaults to "80"; int.Parse throws FormatException if the part is not
			// a number.
			port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
			if (subParams.StreamType == Gardalor.StreamTypes.Main)
			{
				auxiliaryText = GetMainStreamPath();
			}
			else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			{
				auxiliaryText = GetAdditionalStreamPath();
			}

			if (string.IsNullOrEmpty(auxiliaryText)) return false;

			auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

			
			// The base start reads host, port and auxiliaryLabel, so they must be assigned first.
			return base.OpenStream(cancellationToken);
		}
		/// <summary>
		/// Virtual so a subclass can point Main or Extra at another path; GetStreamPath is private,
		/// so an override must build its own string.
		/// </summary>
		protected virtual string GetMainStreamPath()
		{
			return GetStreamPath("0");
		}
		protected virtual string GetAdditionalStreamPath()
		{
			return GetStreamPath("1");
		}
		private string GetStreamPath(string channel)
		{
			return "/GetStream.cgi?Video=" + channel;
		}
		
		public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			// The same credential is used for every settings request below.
			NetworkCredential credentant = new NetworkCredential(conParams.Login, conParams.Password);

			string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

			string channel = null; 
			// The channel is passed as a query parameter, CH=0 for Main and CH=1 for Extra.
			if (subParams.StreamType == Gardalor.StreamTypes.Main)
			{
				channel = "CH=0";
			}
			else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			{
				channel = "CH=1";
			}

			// Resolution is sent first and frame rate second; each request depends only on its own
			// flag.
			if (!subParams.IsUsingCamResolutionSetting)
			{
				
				// The resolution is sent as the code ResolutionFormatter returns, not as raw width
				// and height.
				string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
				// The request is built from the host and port parsed from the configured address, so
				// a path or options in it do not end up in the URL.
				var r = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res));
				Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res) + Environment.NewLine + "Ответ:" + Environment.NewLine + r);
			}
			if (!subParams.IsUsingCamFrameRateSetting)
			{
				// The frame rate goes in unchanged, so a LiveFrameRate of 15 on Extra sends
				// "...SetMultimedia.cgi?CH=1&Fps=15".
				var r = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate));
				Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + r);
			}
			
		}
	}
