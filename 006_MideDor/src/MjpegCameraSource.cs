/*
 * Finds the HTTP stream path of an MJPEG camera channel and opens it through StreamSourceBase. It
 * takes the same steps as the H.264 source: split the address into host and port, query the
 * channel's mode, and build auxiliaryLabel only when the camera reports MJPEG.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class MjpegCameraSource : StreamSourceBase
{
	public MjpegCameraSource(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
	}

	protected override bool OpenStream(System.Threading.CancellationToken cts)
	{
		ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// int.Parse throws FormatException if the port part is not numeric.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));


		// Main queries channel 0 and Extra channel 1. Any other stream type keeps whatever
		// auxiliaryText already holds.
		if (subParams.StreamType == Gardalor.StreamTypes.Main)
			auxiliaryText = GetMainStreamPath();
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
			auxiliaryText = GetSubStreamPath();

		// GetVideoStreamUrl returns null when the channel is not in MJPEG mode, so no receiver is
		// created.
		if (String.IsNullOrEmpty(auxiliaryText))
			return false;

		auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
		return base.OpenStream(cts);
	}

	protected string GetMainStreamPath()
	{
		return GetVideoStreamUrl("0");
	}

	protected string GetSubStreamPath()
	{
		return GetVideoStreamUrl("1");
	}

	string GetVideoStreamUrl(string channel)
	{
		var url = String.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel);
		string rsltString = CameraHttpClient3.SendRequest(Credentials, url);
		// The request URL and the raw response go into a single log entry, separated by new lines.
		Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ:" + Environment.NewLine + rsltString);
		var startBlockSymbol = "<".ToCharArray();
		var delimetrSymbol = "=".ToCharArray();
		var something = TextParser.GetFieldValue(rsltString, "Mode", delimetrSymbol, startBlockSymbol);
		// ToLower makes the comparison case-insensitive, and any mode other than mjpeg yields
		// null.
		if (something.ToLower() != "mjpeg")
			return null;

		return "/GetStream.cgi?Video=" + channel;
	}

	/// <summary>
	/// Установка настроек в камере
	/// </summary>
	/// <param name="conParams"></param>
	/// <param name="subParams"></param>
	public new static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential authorization = new NetworkCredential(conParams.Login, conParams.Password);
		string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}
