using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using Basic.Utils.Cgi;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP.Detection;
using Gardalor;

public class CameraHttpClient
{
	private readonly ConnectionParameters _connectionParameters;
	private readonly Lazy<bool> _isNewFwUsing;

	private const string CGI_GET_CAMERA = "/cgi-bin/getcamera.cgi";
	private const string CGI_READ_NETWORK_CONFIGURATION = "/cgi-bin/NetworkConfiguration.cgi?Action=read_string";
	private const string CGI_SYSTEM_INFO = "/cgi-bin/SystemInformationConfiguration.cgi?Action=read_string";
	private const string CGI_GET_MOTION = "/cgi-bin/getmotion.cgi";
	private const string CGI_LIVE1_SDP = "/live1.sdp";
	private const string CGI_LIVE2_SDP = "/live2.sdp";
	private const string NEW_FW_VERS_BEGIN = "3.0.0.1";

	private readonly CgiWebClient _httpRequestSender = new CgiWebClient(false);

	public CameraHttpClient(ConnectionParameters connectionParameters)
	{
		_connectionParameters = connectionParameters;
		_isNewFwUsing = new Lazy<bool>(IsNewFw);
	}
	
	/// <summary>
	/// Picks the endpoint by the firmware flag. The first use of the lazy flag sends the
	/// system-info requests, and the result is then cached for the life of this instance.
	/// </summary>
	private string GetAppropriateRequestString()
	{
		string request = _isNewFwUsing.Value ? CGI_GET_CAMERA : CGI_READ_NETWORK_CONFIGURATION; 
		return RequestDevice(request);
	}
	
	/// <summary>
	/// Получение rtsp порта из параметров
	/// Пример ответы контроллера:
	/// NetWorkConfiguration(groupID=1000&DDNSMACAddress="00408c112233"&DDNSHostName=""&DDNSGetDDNSAddressCountToUpdate=0&DDNSLastUpdateResult="OK"&DDNSGetDDNSAddressStatus=2&DDNSGetDDNSAddressSuccessCount=1&NET_IPV6=false&RTSPName="LIVE"&RTSPPort(description="RTSP УТЯ©„П0}ВЂРъ(0- 0 65535)"&min=0&max=65535&value=554)&HTTPv6Port=80&SetTelnetPassword=0&http_always=0&GetPPPOEIPAddress="0.0.0.0"&FTPType(description="FTP П• СТ©€(АХРТБњС И©К ТКПРТ)"&type=int&min=0&max=3&value=0)&SMTPPort(description="SMTP Во©ВЂС С(0- 0 65535)"&min=0&max=65535&value=25)&SetSMTPTransmit=0&SMTPAuthID()&SMTPAuthPasssword()&secure_connect=0&POP3Server()&NET_SNMPV3(description="SNMPv3 В РРП°Р ВєП°СР"&type=bool&value=false)&OP_NET_IPFilter(index=0&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=1&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=2&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=3&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=4&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=5&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=6&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=7&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=8&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=9&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=10&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=11&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=12&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=13&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=14&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=15&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=16&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=17&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=18&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=19&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=20&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=21&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=22&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=23&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=24&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=25&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=26&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=27&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=28&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=29&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=30&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=31&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=32&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=33&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=34&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=35&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=36&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=37&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=38&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=39&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=40&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=41&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=42&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=43&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=44&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=45&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=46&type=2&value="0:0:0:0_0.0.0.0")&OP_NET_IPFilter(index=47&type=2&value="0:0:0:0_0.0.0.0"))
	/// или
	/// ActionString=read_string USBReset() SyncTime() DateTimeFormat(0,"Russia MSK-3",MM/DD/YYYY,0,0) SyncTimeConfigKeep()
	/// NetWorkConfiguration() NET_MAC(description="MAC Address"&type=string&value="000000000000") NET_IPAddress(description="IP Address"&type=string&value="0.0.0.0")
	/// NET_NETMask(description="Subnet Mask"&type=string&value="255.255.255.0") NET_GateWay(description="Gateway"&type=string&value="192.168.0.1")
	/// NET_PrimaryDNS(description="Primary DNS"&type=string&value="203.0.113.2") NET_SecondaryDNS(description="Secondary DNS"&type=string&value="203.0.113.9")
	/// DHCP(description="DHCP"&type=radio&options=Off,On&value=Off)
	/// jsonp=jsonp_callback&net_Link_Status={"StatusInfor":[{"ID":"0","Name":"WIFI_LINK_STATUS","Value":"0"},{"ID":"1","Name":"WIRE_LINK_STATUS","Value":"1"},{"ID":"2","Name":"LAST_LINK_STATUS","Value":"1"},{"ID":"3","Name":"NETWORK_STATUS","Value":"0"}]}
	/// или
	/// ActionString=read_string SetTelnetPassword=0 NetWorkConfiguration() DDNSMACAddress="00408c112233" DDNSHostName="" DDNSGetDDNSAddressCountToUpdate=0
	/// DDNSLastUpdateResult="OK" DDNSGetDDNSAddressStatus=2 DDNSGetDDNSAddressSuccessCount=1 RTSPName="LIVE" RTSPPort(description="RTSP Port(0 - 65535)" min=0 max=65535 value=554) HTTPv6Port=80
	/// http_always=0 GetPPPOEIPAddress="0.0.0.0" FTPType(description="FTP Type (Passive Mode)" type=int min=0 max=3 value=0)
	/// SMTPPort(description="SMTP Port(0 - 65535)" min=0 max=65535 value=25) SetSMTPTransmit=0 SMTPAuthID() SMTPAuthPasssword() secure_connect=0 POP3Server()
	/// NET_SNMPV3(description="SNMPv3 Active" type=bool value=false)
	/// OP_NET_IPFilter(index=0 type=2 value="0:0:0:0_0.0.0.0") ...
	/// </summary>
	public int GetRtspPort()
	{
		string data = GetAppropriateRequestString();
		// The flag-true branch takes the digits after rtspPort=" as the whole match. The other
		// branch takes the value= digits inside RTSPPort(...) as group 1. For
		// "...max=65535&value=554)" group 1 is "554".
		string pattern = _isNewFwUsing.Value ? @"(?<=rtspPort=\"")\d+" : @"RTSPPort\(.*?value=(\d+)\)";
		Match responseOfRTSPPortParam = Regex.Match(data, pattern);
		// If no match is found, the error is logged and 554 is returned instead of throwing.
		if (string.IsNullOrEmpty(responseOfRTSPPortParam.Value))
		{
			Logger.LogError("Не удалось определить RTSP-порт", "{24FCB74D-B2EA-4D8D-ABA4-0056E90E7BC3}");
			return 554;
		}
		
		// Only the flag-true branch falls back to 554 on a bad number. The other branch relies on
		// the regex having captured digits only.
		int rtspPort =  _isNewFwUsing.Value ? Basic.ConvertHelper.StringToInt(responseOfRTSPPortParam.Value, 554) :Int32.Parse(responseOfRTSPPortParam.Groups[1].Value);
		return rtspPort;
		
	}

	/// <summary>
	/// Получение rtsp пути из параметров.
	/// В случае, если для подключения используется прошивка старой версии - в зависимости от типа потока будут возвращены статические пути
	/// </summary>
	/// <param name="streamType">тип потока</param>
	public string GetStreamPath (StreamTypes streamType)
	{
		string rtspRelativePath;
		if (_isNewFwUsing.Value)
		{
			string response = GetAppropriateRequestString();
			// The stream type's numeric value plus one picks the key. A value of 0 reads
			// rtspAvStream1 and 1 reads rtspAvStream2.
			int index = (int)streamType + 1;
			//действительные ответы контроллера для запроса CGI_GET_CAMERA:
			// configName="CAM"ADDR=0x0004IDProperty="0"OP_DEVICE_TYPE="NETWORK"OP_AUDIO_SRC_DEVICE="DEVICE_A"OP_AUDIO_PORT=""OP_Analog_Video_Format="NTSC"
			// interfaceNumer="8"rtspMainStreamReady="true"rtspSubStreamReady="true"rtspAvStream1="onvif1"rtspAvStream2="onvif2"rtspAvStream3=""rtspAvStream4=""
			// rtspAvStream5=""rtspAvStream6=""rtspAvStream7=""rtspAvStream8=""dualCamera="false"
			// или
			// configName="CAM"ADDR=0x0004IDProperty="0"OP_DEVICE_TYPE="NETWORK"OP_AUDIO_SRC_DEVICE="DEVICE_A"OP_AUDIO_PORT=""OP_Analog_Video_Format="NTSC"
			// interfaceNumer="8"rtspMainStreamReady="false"rtspSubStreamReady="false"rtspAvStream1=""rtspAvStream2=""rtspAvStream3=""rtspAvStream4=""
			// rtspAvStream5=""rtspAvStream6=""rtspAvStream7=""rtspAvStream8=""dualCamera="false"
			
			Match rtspPath = Regex.Match(response, string.Format(@"(?<=rtspAvStream{0}="")\S+?(?="";)", index));

			// When the path is missing, the error is logged and null is returned, so callers
			// receive null as the RTSP link.
			if (string.IsNullOrEmpty(rtspPath.Value))
			{
				Logger.LogError("Не удалось определить RTSP-путь для подключения", "{EDE624B1-45F0-49AA-A1B5-FFCDFB4A103B}");
				return null;
			}
			// The camera reports the path without a leading slash. For "onvif1" this gives
			// "/onvif1".
			rtspRelativePath = "/" + rtspPath.Value;
		}
		else
		{
			// Any type other than Main gets the second static path.
			rtspRelativePath = streamType == StreamTypes.Main ? CGI_LIVE1_SDP : CGI_LIVE2_SDP;
		}

		return rtspRelativePath;
	}

	/// <summary>
	/// Получение всех пресетов
	/// Пример ответы контроллера:
	/// preset(["home",0,0,0,0] ["p1",822,7338,1000,1000] ["p2",813,7277,1000,1000] ["p3",806,7233,1000,1000] ["p4",805,7385,1000,1000] ["p5",746,7465,1000,1000] ["p6",0,0,0,1]
	/// ["p7",-310,7448,1000,1000] ["p8",355,3039,1000,1000])
	/// </summary>
	public string[] ParsePresetNames()
	{
		string data = GetAppropriateRequestString();
		// The four numeric fields accept an optional minus sign, so an entry such as ["p7",-310,7448,1000,1000] is
		// listed too, and names must be word characters only.
		MatchCollection allPresets = Regex.Matches(data, @"\[""(?<presetName>\w+)"",-?\d+,-?\d+,-?\d+,-?\d+\]");
		// The result keeps the camera's order. An empty response gives an empty array, not null.
		string[] presetNames = allPresets.Cast<Match>().Where(preset => !string.IsNullOrEmpty(preset.Value)).Select(preset => preset.Groups["presetName"].ToString()).ToArray();
		return presetNames;
	}
	
	public string GetFirmwareVersion()
	{
		// Returns an empty string when the FirmwareVersion entry is absent. IsNewFw relies on
		// this.
		string cameraVersion = string.Empty;
		string data = RequestDevice(CGI_SYSTEM_INFO);
		Match version = Regex.Match(data, @"FirmwareVersion\(format=version&value=(\S+)\)");
		if (version.Success)
		{
			cameraVersion = version.Groups[1].Value;
		}

		return cameraVersion;
	}

	/// <summary>
	/// Проверка версии устройства
	/// </summary>
	/// <returns>
	/// <value>true</value> - Если версия прошивки не определена или ниже 3.0.0.1
	/// <value>false</value> - Если версия прошивки 3.0.0.1 или выше
	/// </returns>
	public bool IsNewFw()
	{
		//прошивка 2.7  не содержат параметра FirmwareVersion(format=version&value=2.8.0.0) 
		if (GetFirmwareVersion() == string.Empty)
			return true;
		
		//сравниваем версию устройства с версией 3.0.0.1
		var versCurrentDev = new System.Version (GetFirmwareVersion());
		return versCurrentDev.CompareTo (new System.Version(NEW_FW_VERS_BEGIN)) < 0;			
	}
	
	private string RequestDevice(string path)
	{
		// Every device request uses basic/digest authentication with this instance's connection
		// parameters.
		CgiRequest2 m_Request = new CgiRequest2 (_connectionParameters, path);
		m_Request.AuthenticationType = WebRequestAuthenticationType.BaseDigest;
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(m_Request);
		return _httpRequestSender.DownloadString(webRequest, null, null, null);
	}

	
	public string GetMotionConfig()
	{
	   return RequestDevice(CGI_GET_MOTION);
	}
	
}
