using System;
using Basic.Utils.Network;
using System.Net;
using System.Threading;


using System.Security.Cryptography;
using Basic.Data;
using Gardalor;
using Gardalor.Frames.Video;

using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Camera session that builds a GetStream.cgi address for the chosen stream and hands the
/// connection to the base session.
/// </summary>
public class HttpStreamCamera : VideoStreamSessionBase
	{
		public HttpStreamCamera(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			
		}
		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
		{
			ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
			if (subParams.StreamType == Gardalor.StreamTypes.Main)
			{
				auxiliaryText = GetMainStreamPath();
			}
			else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			{
				auxiliaryText = GetAdditionalStreamPath();
			}

			// A stream type other than Main or Additional leaves auxiliaryText unset, so the start fails
			// here instead of connecting to a bare host.
			if (string.IsNullOrEmpty(auxiliaryText)) return false;

			auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

			
			// host, port and auxiliaryLabel must be set before this call, because the base session
			// reads them when it connects.
			return base.OpenStream(cancellationToken);
		}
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
		
		/// <summary>
		/// Sends the resolution and frame-rate settings only where the camera's own setting is not
		/// chosen, then logs each request and reply.
		/// </summary>
		public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			NetworkCredential credentant = new NetworkCredential(conParams.Login, conParams.Password);

			string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

			string channel = null; 
			if (subParams.StreamType == Gardalor.StreamTypes.Main)
			{
				channel = "CH=0";
			}
			else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			{
				channel = "CH=1";
			}

			if (!subParams.IsUsingCamResolutionSetting)
			{
				
				string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
				// The request URL uses the host and port parsed from the configured address, not the
				// full address, which may carry a path or options.
				var r = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res));
				Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res) + Environment.NewLine + "Ответ:" + Environment.NewLine + r);
			}
			if (!subParams.IsUsingCamFrameRateSetting)
			{
				var r = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate));
				Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + r);
			}

		}
	}
