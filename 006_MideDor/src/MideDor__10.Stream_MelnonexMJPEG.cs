/*
 * Sets up a camera stream through HTTP CGI commands. PrepareStream takes host and port from the
 * connection address and picks stream 1 for the main stream or 2 otherwise, then hands over to the
 * base class. The static SetCameraSettings works apart from streaming. For each of resolution,
 * compression and frame rate that the camera is not left to choose, it reads the stream's current
 * settings with GetCurrentSettings. It then sends one set command that carries all four values
 * with only one of them changed.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Drawing.Imaging;
using System.ServiceModel.Discovery;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Basic.Data;

public class CgiStreamFrameProvider : CameraFrameProviderBase
{
	public CgiStreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareStream()
	{
		// Host is the host part of the address, with the whole address passed as the third
		// argument. The port text is taken the same way with "80" as the third argument, and
		// int.Parse throws FormatException if that text is not a number.
		Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		// Any stream type other than MainStream selects stream 2.
		if (subParams.StreamType == StreamTypes.MainStream)
		{
			videoStreamID = 1;
		}
		else
		{
			videoStreamID = 2;
		}

		return base.PrepareStream();
	}

	protected override string GetDeviceModel()
	{
		return null;
	}

	protected override string GetDeviceName()
	{
		return null;
	}

	/// <summary>
	/// Sends the query command and takes FORMAT, RESOLUTION, FRAMERATE and QUALITY from between
	/// '&gt;' and '&lt;'. streamId follows the same MainStream-to-1, otherwise-2 rule as
	/// PrepareStream, and is returned so that the caller's set command addresses the block that was
	/// read.
	/// </summary>
	private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution,
		out string currentFrameRate, out string currentQuality)
	{
		var credentials = new NetworkCredential(conParams.Login, conParams.Password);
		var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		var request = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address);
		var res = HttpHelper3.SendMessageToDevice(credentials, request);

		if (subParams.StreamType == StreamTypes.MainStream)
		{
			streamId = "1";
		}
		else
		{
			streamId = "2";
		}

		// If the reply has no block for this stream, IndexOf returns -1 and the reply is read
		// uncut.
		var streamStartIndex = res.IndexOf("<STREAMID>" + streamId);

		// Cutting at this stream's tag drops any earlier streams' blocks from the text searched
		// below, so their tags are not read in place of this stream's.
		if (streamStartIndex >= 0)
			res = res.Substring(streamStartIndex);

		currentStreamType = ConfigParser.ExtractValue(res, "FORMAT", new[] { '>' }, new[] { '<' });
		currentResolution = ConfigParser.ExtractValue(res, "RESOLUTION", new[] { '>' }, new[] { '<' });
		currentFrameRate = ConfigParser.ExtractValue(res, "FRAMERATE", new[] { '>' }, new[] { '<' });
		currentQuality = ConfigParser.ExtractValue(res, "QUALITY", new[] { '>' }, new[] { '<' });
	}

	/// <summary>
	/// The three branches are independent and run in the order resolution, compression, frame rate.
	/// When all three Using flags are true, nothing is queried or sent. Each branch queries the
	/// device again, so its command resends the values the device reports after the previous
	/// branch's change, not values read before it.
	/// </summary>
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		var credentials = new NetworkCredential(conParams.Login, conParams.Password);
		var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		string streamId;
		string currentStreamType;
		string currentResolution;
		string currentFrameRate;
		string currentQuality;

		if (!subParams.IsUsingCamResolutionSetting)
		{
			GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
			// Only RESOLUTION takes a new value; format, quality and frame rate are sent back as
			// read.
			var newRes = ResolutionFormatter.MapGlobalResolutionToDeviceResolutionString(subParams.VideoResolution);
			var req = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT>" +
				"<FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
				conParams.Address, streamId, currentStreamType, newRes, currentQuality, currentFrameRate);
			Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine +	"Запрос: " + req);
			var resp = HttpHelper3.SendMessageToDevice(credentials, req);
			Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resp);
		}

		if (!subParams.IsUsingCamCompressionSetting)
		{
			GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
			var level = subParams.CompressionLevel;
			// The level is scaled by ten and sorted into a device quality value. For example, a
			// level of 5 becomes 50, falls in 48 to 59 and sends quality 21. Anything at 84 or
			// above, or below zero, falls through to 50.
			level = level * 10;
			if (level >= 0 && level < 12)
			{
				level = 1;
			}
			else if (level >= 12 && level < 24)
			{
				level = 3;
			}
			else if (level >= 24 && level < 36)
			{
				level = 8;
			}
			else if (level >= 36 && level < 48)
			{
				level = 14;
			}
			else if (level >= 48 && level < 60)
			{
				level = 21;
			}
			else if (level >= 60 && level < 72)
			{
				level = 29;
			}
			else if (level >= 72 && level < 84)
			{
				level = 40;
			}
			else
			{
				level = 50;
			}
			var req = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT>" +
				"<RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
				conParams.Address, streamId, currentStreamType, currentResolution, level, currentFrameRate);
			Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + req);
			var resp = HttpHelper3.SendMessageToDevice(credentials, req);
			Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + resp);
		}

		if (!subParams.IsUsingCamFrameRateSetting)
		{
			GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
			// Here LiveFrameRate replaces FRAMERATE; the other three fields are resent as read.
			var req = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT>" +
				"<RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
				conParams.Address, streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);
			Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + req);
			var resp = HttpHelper3.SendMessageToDevice(credentials, req);
			Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + resp);
		}
	}
}
