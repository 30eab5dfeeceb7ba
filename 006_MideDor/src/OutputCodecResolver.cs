/*
 * Picks the output sound codec by fetching the device's audio page over HTTP and reading the
 * selected codec option. It falls back to G.711 when the page is empty and to 32 kbps G.726 when
 * no known option is selected.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;

using System.Net;

using Gardalor.Types;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;

public static class OutputCodecResolver
{
	public static OutputSoundCodec GetOutputCodec(ConnectionParameters conParam)
    {
		var credential = new NetworkCredential()
		{
			Domain = conParam.Address,
			UserName = conParam.Login,
			Password = conParam.Password
		};

		var html
		  = HttpDeviceHelper.GetTextWithOptions(credential, string.Format("http://{0}{1}", conParam.Address, "/audio.html"), true, true, null, "\r\n", false, 15000);

		if (string.IsNullOrEmpty(html))
        {
			Logger.LogError("Не удалось определить тип кодека", "2ABA9E7A-54F1-43A0-AEA1-0E8B37874DB3");
			return new G711UOutputSoundCodec();
        }

		// Example: '<option value="1" selected>G.726 (24Kbps)</option>' yields 'G.726 (24Kbps)'
		// and so the 24000 codec, while no match yields an empty string and the 32000 default.
		var id = Regex.Match(html,"(?<=<option value=\"\\d\" selected>)G.*(?=</option>)").ToString();

		if (id == "G.711 (64Kbps)")
			return new G711UOutputSoundCodec();
		if (id == "G.726 (24Kbps)")
			return new G726OutputSoundCodec(24000, (GBitOrder)1);

		return new G726OutputSoundCodec(32000, (GBitOrder)1);
		
    }
}
