/*
 * Queries the camera's two-way audio channel list over HTTP to choose an output codec, learn the
 * channel id and switch audio transmission on or off. The channel id is fetched at most once, on
 * first access to ChannelId, and then cached. The ISAPI subclass changes only the base path that
 * every request is built on.
 */
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public class AudioChannelClient
{
	private const string DefaultChannelId = "1";
	private readonly ConnectionParameters _conParams;
	private readonly Lazy<string> _channelId;
	private readonly object _syncRoot = new object();
	public AudioChannelClient(ConnectionParameters conParams)
	{
		_conParams = conParams;
		// In thread-safe mode LoadChannelId runs once even under concurrent first access. Its
		// result is cached, including the "1" fallback, and so is any exception it throws.
		_channelId = new Lazy<string>(new Func<string>(LoadChannelId), isThreadSafe: true);
	}
	/// <summary>
	/// This is static, so one requester serves every instance.
	/// </summary>
	private static readonly HttpRequester _httpRequester = new HttpRequester(false);
	public string ChannelId => _channelId.Value;
	public virtual string AudioChannelsPath => "/PSIA/Custom/SelfExt/TwoWayAudio/channels";
	public OutputSoundCodec GetOutputSoundCodec()
	{
		string url = AudioChannelsPath;
		string response = GetRequest(url);
		if (string.IsNullOrEmpty(response))
		{
			Logger.Error("Ошибка при определении звукового кодека", "E1B7B502-0F1F-4ECD-8E9E-129E7D0B7FB8");
			return new G711UOutputSoundCodec(320);
		}
		// A regex takes the text between the first tag pair without parsing XML. No match gives an
		// empty string.
		string compressionType = Regex.Match(response, "(?<=<audioCompressionType>)(.*)(?=</audioCompressionType>)").ToString();
		if (compressionType == "G.726")
		{
			return new G726OutputSoundCodec(16000, (Gardalor.Frames.Sound.GBitOrder)1, 8000, 80);
		}
		if (compressionType == "G.711ulaw")
		{
			return new G711UOutputSoundCodec(320);
		}
		// Any other value, including an empty match, selects A-law.
		return new G711AOutputSoundCodec(320);
	}
	public void SetAudioTransmissionEnabled(bool enabled)
	{
		// The lock keeps the read-compare-send sequence from interleaving between callers.
		lock (_syncRoot)
		{
			string response = GetRequest($"{AudioChannelsPath}/{ChannelId}");
			if (string.IsNullOrEmpty(response))
			{
				Logger.Error("Ошибка при попытке включения/выключения передачи звука", "FB50A50B-ABC9-4287-9145-B3A08DBB357C");
				return;
			}
			// An unparseable value leaves result false, so enabling always sends "open" and
			// disabling sends nothing.
			bool.TryParse(Regex.Match(response, "(?<=<enabled>)(.*)(?=</enabled>)").ToString(), out var result);
			if (result != enabled)
			{
				string command = (enabled ? "open" : "close");
				string url = $"{AudioChannelsPath}/{ChannelId}/{command}";
				RequestSettings request = new RequestSettings(_conParams, url);
				WebRequest webRequest = WebRequestFactory.CreatePutRequest(request);
				// Sends a PUT with an empty body.
				_httpRequester.DownloadString(webRequest, new WebRequestData(string.Empty), null, null);
			}
		}
	}
	private string LoadChannelId()
	{
		string response = GetRequest(AudioChannelsPath);
		if (string.IsNullOrEmpty(response))
		{
			Logger.Error("Ошибка при получении номера канала передачи звука", "1DF17BFC-F6A3-46DA-8030-430A0B233204");
			return "1";
		}
		XDocument xDocument = XDocument.Parse(response);
		if (xDocument.Root == null)
		{
			throw new Basic.Exceptions.ParsingException("Ошибка при чтении xml");
		}
		XNamespace nameSpace = xDocument.Root.GetDefaultNamespace();
		// Takes the first id element at any depth, which is the first listed channel.
		XElement xElement = xDocument.Root.Descendants(nameSpace + "id").FirstOrDefault();
		if (xElement != null)
		{
			return xElement.Value;
		}
		return "1";
	}
	private string GetRequest(string url)
	{
		RequestSettings request = new RequestSettings(_conParams, url);
		WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
		return _httpRequester.DownloadString(webRequest, null, null, null);
	}
}
public class IsapiAudioChannelClient : AudioChannelClient
{
	public IsapiAudioChannelClient(ConnectionParameters conParams)
		: base(conParams)
	{
	}
	public override string AudioChannelsPath => "/ISAPI/System/TwoWayAudio/channels";
}
