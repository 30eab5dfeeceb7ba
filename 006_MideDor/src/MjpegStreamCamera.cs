/*
 * Prepares a camera stream for the motion-and-audio base by splitting the configured address into
 * host and port and building the GetStream.cgi URL for the chosen channel. Main maps to video
 * channel 0 and Extra to channel 1. The static SetCameraSettings pushes up to three settings to
 * the camera through SetMultimedia.cgi, in this order: resolution, JPEG quality derived from the
 * compression level, and frame rate. Each one is sent only when the sub-stream does not defer to
 * the camera's own setting. Each request and the camera's reply are written to the log.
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

public class MjpegStreamCamera : MotionAudioStreamBase
	{
		public MjpegStreamCamera(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			
		}
		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
		{
			ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			// The port defaults to the text "80" before parsing; int.Parse throws if the port part
			// is not numeric.
			port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
			// The stream type picks the path, and GetMainStreamPath or GetAdditionalStreamPath can
			// be overridden to change it.
			if (subParams.StreamType == Gardalor.StreamTypes.Main)
			{
				auxiliaryText = GetMainStreamPath();
			}
			else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			{
				auxiliaryText = GetAdditionalStreamPath();
			}

			// An unknown stream type leaves auxiliaryText empty, and the start returns false before any
			// connection is made.
			if (string.IsNullOrEmpty(auxiliaryText)) return false;

			auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

			
			// The base reads ipAddress, port and auxiliaryLabel when it builds its receiver, so
			// they are assigned above first.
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
		/// <summary>
		/// Channel "0" or "1" is appended as the Video query value.
		/// </summary>
		private string GetStreamPath(string channel)
		{
			return "/GetStream.cgi?Video=" + channel;
		}
		
		public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			// Login and password form one credential that is reused by every request below.
			NetworkCredential credentant = new NetworkCredential(conParams.Login, conParams.Password);

			string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
			int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

			string channel = null; 
			// The CH value selects which camera channel the settings apply to, matching the stream
			// type.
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
				
				// Resolution is sent as the code produced by ResolutionFormatter.
				string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
				var response = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res));
				Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, channel, res) + Environment.NewLine + "Ответ:" + Environment.NewLine + response);
			}
			if (!subParams.IsUsingCamCompressionSetting)
			{
				// Integer division maps a higher compression level to a lower quality value: level
				// 1 gives (499-99)/4 = 100, level 3 gives 202/4 = 50, level 5 gives 4/4 = 1.
				int comp = (499 - 99 * subParams.CompressionLevel) / 4;
				var response = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", address, port, channel, comp));
				Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", address, port, channel, comp) + Environment.NewLine + "Ответ:" + Environment.NewLine + response);
			}
			// The frame rate is sent as is, so a LiveFrameRate of 25 on Main sends
			// "...SetMultimedia.cgi?CH=0&Fps=25".
			if (!subParams.IsUsingCamFrameRateSetting)
			{
				var response = CameraHttpClient3.SendRequest(credentant, string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate));
				// The log holds the rebuilt request URL followed by the camera's response text.
				Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, channel, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + response);
			}

		}
	}
