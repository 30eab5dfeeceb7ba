/*
 * Streams the device's second stream through EpnStreamSession and can push resolution, compression
 * and frame-rate settings to the camera over CGI. PrepareStream fixes the stream number at 2 and
 * fills in Host and Port, which the base class then uses to build the session. SetCameraSettings
 * runs up to three query-then-set rounds. In each round, GetCurrentSettings reads the current
 * values, MapCompressionToQuality turns a compression level into a quality number, and
 * SendSettings formats, sends and logs one set command.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Basic.Utils.Network;

public class SecondaryStreamEpnProvider : EpnStreamProviderBase
{
	public SecondaryStreamEpnProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareStream()
	{
		Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		// Set to 2 whatever the StreamType, while the settings methods below pick stream 1 or 2
		// from StreamType.
		videoStreamID = 2;

		// The base PrepareStream passes Host, Port and videoStreamID to the new EpnStreamSession,
		// so they must be assigned before this call.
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

	private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution,
		out string currentFrameRate, out string currentQuality)
	{
		var credentials = new NetworkCredential(conParams.Login, conParams.Password);
		var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		var request = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address);
		var settings = HttpHelper3.SendMessageToDevice(credentials, request);

		// Chosen from StreamType and returned, so that the set command addresses the same block
		// that was read.
		streamId = subParams.StreamType == StreamTypes.MainStream ? "1" : "2";

		// A reply with no block for this stream makes IndexOf return -1, so it is read uncut.
		var streamStartIndex = settings.IndexOf("<STREAMID>" + streamId);
		// Cutting here drops earlier streams' blocks from the text searched below, so their tags
		// are not read in place of this stream's.
		if (streamStartIndex >= 0)
			settings = settings.Substring(streamStartIndex);

		currentStreamType = ConfigParser.ExtractValue(settings, "FORMAT", new[] { '>' }, new[] { '<' });
		currentResolution = ConfigParser.ExtractValue(settings, "RESOLUTION", new[] { '>' }, new[] { '<' });
		currentFrameRate = ConfigParser.ExtractValue(settings, "FRAMERATE", new[] { '>' }, new[] { '<' });
		currentQuality = ConfigParser.ExtractValue(settings, "QUALITY", new[] { '>' }, new[] { '<' });
	}

	/// <summary>
	/// Integer levels map as follows: 0 and 1 to 1, 2 to 3, 3 to 8, 4 to 14, 5 to 21, 6 to 29, 7
	/// and 8 to 40, and 9 or more, or any negative value, to 50. For example, 5 scales to 50, which
	/// lies in 48 to 59 and gives 21.
	/// </summary>
	private static int MapCompressionToQuality(int compressionLevel)
	{
		var scaled = compressionLevel * 10;
		if (scaled >= 0 && scaled < 12) return 1;
		if (scaled >= 12 && scaled < 24) return 3;
		if (scaled >= 24 && scaled < 36) return 8;
		if (scaled >= 36 && scaled < 48) return 14;
		if (scaled >= 48 && scaled < 60) return 21;
		if (scaled >= 60 && scaled < 72) return 29;
		if (scaled >= 72 && scaled < 84) return 40;
		return 50;
	}

	/// <summary>
	/// resolution, quality and frameRate are objects, so both the strings read back and numeric
	/// values can be formatted in. title begins both the request log entry and the reply log entry.
	/// </summary>
	private static void SendSettings(NetworkCredential credentials, string address, string title, string streamId, string format, object resolution, object quality, object frameRate)
	{
		var req = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT>" +
			"<RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>",
			address, streamId, format, resolution, quality, frameRate);
		Logger.Write(title + Environment.NewLine + "Запрос: " + req);
		var resp = HttpHelper3.SendMessageToDevice(credentials, req);
		Logger.Write(title + Environment.NewLine + "Ответ: " + resp);
	}

	/// <summary>
	/// Each branch queries again before sending, so its command resends what the device reports
	/// after the previous branch rather than values read earlier. With all three Using flags true,
	/// nothing is sent.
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
			var newRes = ResolutionFormatter.MapGlobalResolutionToDeviceResolutionString(subParams.VideoResolution);
			SendSettings(credentials, conParams.Address, "Смена настроек на камере: разрешение.", streamId, currentStreamType, newRes, currentQuality, currentFrameRate);
		}

		if (!subParams.IsUsingCamCompressionSetting)
		{
			GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
			var quality = MapCompressionToQuality(subParams.CompressionLevel);
			SendSettings(credentials, conParams.Address, "Смена настроек на камере: компрессия.", streamId, currentStreamType, currentResolution, quality, currentFrameRate);
		}

		if (!subParams.IsUsingCamFrameRateSetting)
		{
			GetCurrentSettings(conParams, subParams, out streamId, out currentStreamType, out currentResolution, out currentFrameRate, out currentQuality);
			SendSettings(credentials, conParams.Address, "Смена настроек на камере: фпс.", streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);
		}
	}
}
