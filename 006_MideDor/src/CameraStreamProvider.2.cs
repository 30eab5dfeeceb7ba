/*
 * Prepares a camera stream connection. Initialize takes the host and default port from the address
 * and sets a one-bit channel mask, then asks the camera over HTTP for a data port. The returned
 * port replaces the default before the base connection starts. GetDataPort returns null when the
 * lookup fails, and Initialize then stops.
 */
using System;
using System.Net;
using System.ServiceModel.Syndication;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using LtvGorizontSDK;

public class CameraStreamProvider : FrameProviderBase5
{
	public CameraStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		;
	}

	/**
	 * Инициировать процесс получения потока.
	 */
	protected override bool Initialize()
	{
		Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
		Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		if (conParams.IsMultiChannelServer)
		{
			// The mask is 2 raised to the channel number, so channel 3 gives 8.
			ChannelMask = (byte)Math.Pow(2, double.Parse(conParams.ChannelNum.ToString()));
		}
		else
		{
			ChannelMask = 1;
		}

		string str = GetDataPort();
		if (!String.IsNullOrEmpty(str))
		{
			// Int32.Parse throws if the extracted text is not numeric.
			Port = Int32.Parse(str);
		}
		else
		{
			// Returns without calling base.Initialize, so no connection is attempted.
			return false; //Нет адреса - нет подключения
		}

		return base.Initialize(); //Подключение по порту 
	}

	private String GetDataPort()
	{
		try
		{
			// The TickCount value differs between calls.
			string url = String.Format("http://{0}/play.xml?action=get&random_port={1}", conParams.Address, Environment.TickCount);
			string[] head = HttpHelper3.GetResponseLines(CameraCredentials, url);
			Logger.Log(
				"Определеление порта данных: " + Environment.NewLine +
				"Запрос: " + url + Environment.NewLine +
				"Ответ: " + string.Join("\n", head));

			foreach (String s in head)
			{
				if (s.Contains("port"))
				{
					// Takes the text between '>' and '<' on the first line containing "port".
					return ConfigParser.ExtractValue(s, "port", new char[] { '>' }, new char[] { '<' });
				}
			}
			return null;
		}
		catch (Exception e)
		{
			// Any failure, including HTTP errors, is logged and turned into a null result.
			Logger.Log(e.Message);
			return null;
		}
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);

		String address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
		int port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}
