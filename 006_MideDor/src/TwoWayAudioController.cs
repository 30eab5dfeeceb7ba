/// <summary>
/// Controls the camera's outgoing two-way audio through HTTP GET and POST requests under the
/// TwoWayAudio channels path. The channel id is read from the channel list on the first use of
/// ChannelId, then reused for every later enable or disable request. GetOutputSoundCodec and
/// DefineChannelId both read that list, one for the compression type and the other for the first id
/// element.
/// </summary>
public class TwoWayAudioController {
    public const string ChannelsPath = "/PSIA/Custom/SelfExt/TwoWayAudio/channels";
    private const string DefaultChannelId = "1";
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
    private readonly System.Lazy<string> _channelId;
    private readonly CgiWebClient _httpClient = new CgiWebClient(false);
    private readonly object _syncRoot = new object();
    public TwoWayAudioController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) {
        _conParams = conParams;
        // The true flag makes DefineChannelId run at most once across threads. If it throws, Lazy
        // caches the exception and ChannelId rethrows it on every later read.
        _channelId = new System.Lazy<string>(DefineChannelId, true);
    }
    public string ChannelId {
        get {
            return _channelId.Value;
        }
    }
    public Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec GetOutputSoundCodec() {
        string codecName;
        codecName = GetPsiaResponse(ChannelsPath);
        // A null or empty reply falls back to μ-law with 320-byte packets.
        if (string.IsNullOrEmpty(codecName)) {
            ErrorLogger.Warn("Ошибка при определении звукового кодека", "E1B7B502-0F1F-4ECD-8E9E-129E7D0B7FB8");
            return new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(320);
        }
        string codecNameCopy;
        // Takes the text between the first audioCompressionType tags. The dot does not match line
        // breaks, so tags split across lines give an empty match.
        codecNameCopy = System.Text.RegularExpressions.Regex.Match(codecName, "(?<=<audioCompressionType>)(.*)(?=</audioCompressionType>)").ToString();
        if (codecNameCopy == "G.726") {
            return new Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec(16000, Gardalor.Frames.Sound.GBitOrder.Normal, 8000, 80);
        }
        if (codecNameCopy == "G.711ulaw") {
            return new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(320);
        }
        // Any other name, including an empty match, selects A-law.
        return new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(320);
    }
    public void SetAudioEnabled(bool enable) {
        // The lock stops the read, compare and post steps of two calls from interleaving. The
        // first ChannelId read inside it may make its own GET.
        lock (_syncRoot) {
            var result = GetPsiaResponse(string.Format("{0}/{1}", ChannelsPath, ChannelId));
            if (string.IsNullOrEmpty(result)) {
                ErrorLogger.Warn("Ошибка при попытке включения/выключения передачи звука", "FB50A50B-ABC9-4287-9145-B3A08DBB357C");
                return;
            }
            bool parseb;
            // If the enabled text fails to parse, parseb stays false, so a request to disable
            // sends nothing.
            bool.TryParse(System.Text.RegularExpressions.Regex.Match(result, "(?<=<enabled>)(.*)(?=</enabled>)").ToString(), out parseb);
            if (parseb == enable) {
                return;
            }
            var enableString = enable ? "open" : "close";
            var path = string.Format("{0}/{1}/{2}", ChannelsPath, ChannelId, enableString);
            var request = new RequestSettings(_conParams, path);
            var webRequest = WebRequestFactory.CreatePostRequest(request);
            // POST with an empty body; the last path segment, open or close, carries the change.
            _httpClient.DownloadString(webRequest, new WebRequestData(string.Empty), null, null);
        }
    }
    private string DefineChannelId() {
        var mainBufferSrv = GetPsiaResponse(ChannelsPath);
        if (string.IsNullOrEmpty(mainBufferSrv)) {
            ErrorLogger.Warn("Ошибка при получении номера канала передачи звука", "1DF17BFC-F6A3-46DA-8030-430A0B233204");
            return "1";
        }
        System.Xml.Linq.XDocument srvCapabilities;
        // The DTD is ignored and no resolver is set, so the reply cannot make the parser fetch
        // external entities.
        var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
        using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(mainBufferSrv), readerSettings)) {
            srvCapabilities = System.Xml.Linq.XDocument.Load(reader);
        }
        // Unlike the empty-reply case, a document with no root throws instead of returning a
        // default.
        if (srvCapabilities.Root == null) {
            throw new Basic.Exceptions.ParsingException("Ошибка при чтении xml");
        }
        System.Xml.Linq.XNamespace d;
        d = srvCapabilities.Root.GetDefaultNamespace();
        // Finds the first id element anywhere under the root in the root's default namespace. An
        // id in another namespace is not found, and the method returns "1".
        var service = System.Linq.Enumerable.FirstOrDefault(srvCapabilities.Root.Descendants(d + "id"));
        if (service != null) {
            return service.Value;
        }
        return "1";
    }
    /// <summary>
    /// Returns the body just as DownloadString gives it; callers treat null or empty as failure.
    /// </summary>
    private string GetPsiaResponse(string pathForService) {
        var onvifDescription = new RequestSettings(_conParams, pathForService);
        var deviceInfoRequest = WebRequestFactory.CreateGetRequest(onvifDescription);
        var result = _httpClient.DownloadString(deviceInfoRequest, null, null, null);
        return result;
    }
}
