/*
 * Finds the HTTP stream path of an H.264 camera channel and opens it through FrameSourceBase.
 * OpenStream splits the configured address into host and port and asks the camera through GetUrl
 * whether the chosen channel is in H.264 mode. Only when a path comes back does it build
 * auxiliaryLabel and call the base OpenStream.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class H264CameraSource : FrameSourceBase
{
	public H264CameraSource(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
	}

	protected override bool OpenStream(System.Threading.CancellationToken cts)
	{
		ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// int.Parse throws FormatException if the port part is not numeric.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		// Stream types other than Main and Extra leave auxiliaryText unchanged, so a previous
		// value may be reused.
		if (subParams.StreamType == Gardalor.StreamTypes.Main)
            auxiliaryText = GetMainStreamPath();
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            auxiliaryText = GetSubStreamPath();

		// GetUrl returns null when the channel's mode is not H.264, so the open ends with false
		// before any receiver is built.
		if (String.IsNullOrEmpty(auxiliaryText))
			return false;

		auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
		return base.OpenStream(cts);
	}

    protected string GetMainStreamPath()
    {
        return GetUrl("0");
    }

    protected string GetSubStreamPath()
    {
        return GetUrl("1");
    }

	string GetUrl(string channel)
    {
        // The query uses the raw configured address, including any port it carries, rather than
        // the parsed host and port.
        var url = String.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, channel);
        var rsltString = CameraHttpClient3.SendRequest(Credentials, url);
        var dbgLogBuilder = new System.Text.StringBuilder();
        dbgLogBuilder.AppendLine("Определение типа кодека.");
        dbgLogBuilder.AppendLine("Запрос: " + url);
        dbgLogBuilder.AppendLine("Ответ:");
        dbgLogBuilder.Append(rsltString);

        Logger.Log(dbgLogBuilder.ToString());

        var startBlockSymbol = "<".ToCharArray();
        var delimetrSymbol = "=".ToCharArray();
        // Reads the Mode field, with '=' separating name from value and '<' starting a block.
        var something = TextParser.GetFieldValue(rsltString, "Mode", delimetrSymbol, startBlockSymbol);
        // ToLower makes the check case-insensitive, so "H264" also matches.
        if (something.ToLower() != "h264")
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
