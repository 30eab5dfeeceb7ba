/*
 * Controls a device's two-way audio channel through HTTP GET and PUT requests, all built under the
 * overridable AudioChannelsPath. GetOutputSoundCodec picks a codec from the channel list's
 * audioCompressionType. SetAudioEnabled reads the current channel's enabled flag and sends open or
 * close only when the state has to change. ChannelId is loaded once, on first use, from the first
 * id element of the channel list. Null or empty responses are logged and answered with a default
 * codec, a default channel id, or no action.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using System;

public class TwoWayAudioChannel
{
    private const string DefaultChannelId = "1";
    private readonly ConnectionParameters _conParams;
    private readonly Lazy<string> _channelId;
    private readonly object _syncRoot = new object();
    public TwoWayAudioChannel(ConnectionParameters conParams)
    {
        _conParams = conParams;
        // With isThreadSafe true, LoadChannelId runs at most once even under concurrent access.
        // Later reads reuse its result, including the "1" fallback, and an exception it throws is
        // cached and rethrown on each access.
        _channelId = new Lazy<string>(LoadChannelId, true);
    }
    public string ChannelId => _channelId.Value;
    public virtual string AudioChannelsPath => "/PSIA/Custom/SelfExt/TwoWayAudio/channels";
    public OutputSoundCodec GetOutputSoundCodec()
    {
        var outputSoundAddress = AudioChannelsPath;
        var resultXmlTwoWayAudio = GetResponse(outputSoundAddress);
        if (string.IsNullOrEmpty(resultXmlTwoWayAudio))
        {
            Logger.LogError("Ошибка при определении звукового кодека", "E1B7B502-0F1F-4ECD-8E9E-129E7D0B7FB8");
            // An empty response yields G.711 u-law, while an unrecognised compression type below
            // yields G.711 A-law.
            return new G711UOutputSoundCodec(320);
        }
        // Match takes the text between the tags, or an empty string when the tag is absent. An
        // absent tag falls through to A-law, and "G.726" selects the G726 codec.
        var audioCompressionType = Regex.Match(resultXmlTwoWayAudio, "(?<=<audioCompressionType>)(.*)(?=</audioCompressionType>)").ToString();
        if (audioCompressionType == "G.726") return new G726OutputSoundCodec(16000, GBitOrder.NetworkBitOrder, 8000, 80);
        if (audioCompressionType == "G.711ulaw") return new G711UOutputSoundCodec(320);
        return new G711AOutputSoundCodec(320);
    }
    public void SetAudioEnabled(bool b)
    {
        // The lock covers the whole read-compare-PUT sequence, so two callers cannot both see the
        // old state and both send a command.
        lock (_syncRoot)
        {
            var getTwoWayAudioChannel = GetResponse($"{AudioChannelsPath}/{ChannelId}");
            if (string.IsNullOrEmpty(getTwoWayAudioChannel))
            {
                Logger.LogError("Ошибка при попытке включения/выключения передачи звука", "FB50A50B-ABC9-4287-9145-B3A08DBB357C");
                return;
            }
            // If TryParse fails, resultBool stays false, so a missing or unparsable enabled tag
            // counts as disabled. Enabling then sends open, while disabling returns without a
            // request.
            bool.TryParse(Regex.Match(getTwoWayAudioChannel, "(?<=<enabled>)(.*)(?=</enabled>)").ToString(), out var resultBool);

            if (resultBool == b)
            {
                return;
            }
            // Example: enabling channel 1 sends a PUT to {AudioChannelsPath}/1/open with an empty
            // body. The response is ignored.
            var methodName = b ? "open" : "close";

            var apiUrlOpen = $"{AudioChannelsPath}/{ChannelId}/{methodName}";
            var uriOpen = new RequestSettings(_conParams, apiUrlOpen);

            var httpRequestOpen = WebRequestFactory.CreatePutRequest(uriOpen);
            HttpCommandSender.DownloadString(httpRequestOpen, new WebRequestData(string.Empty), null, null);
        }
    }

    private string LoadChannelId()
    {
        var getTwoWayAudioChannel = GetResponse(AudioChannelsPath);
        if (string.IsNullOrEmpty(getTwoWayAudioChannel))
        {
            Logger.LogError("Ошибка при получении номера канала передачи звука", "1DF17BFC-F6A3-46DA-8030-430A0B233204");
            return DefaultChannelId;
        }
        // XDocument.Parse throws on malformed XML, so such a response escapes this method instead
        // of falling back to the default id.
        var xDoc = XDocument.Parse(getTwoWayAudioChannel);
        if (xDoc.Root == null)
        {
            throw new ParsingException($"Ошибка при чтении xml");
        }
        // The id lookup uses the root's default namespace, so an id element in another namespace
        // is not found and "1" is returned. Descendants searches at any depth and takes the first
        // match.
        var ns = xDoc.Root.GetDefaultNamespace();
        var xTwoWayAudioChannel = xDoc.Root.Descendants(ns + "id").FirstOrDefault();
        return xTwoWayAudioChannel != null ? xTwoWayAudioChannel.Value : DefaultChannelId;
    }

    private string GetResponse(string addresOperation)
    {
        RequestSettings uriOperation = new RequestSettings(_conParams, addresOperation);
        var httpRequestOperation = WebRequestFactory.CreateGetRequest(uriOperation);
        // Callers treat a null or empty result from here as a failed request.
        var resultXmlDocument = HttpCommandSender.DownloadString(httpRequestOperation, null, null, null);
        return resultXmlDocument;
    }
    /// <summary>
    /// One static client is shared by every instance and subclass.
    /// </summary>
    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);
}
