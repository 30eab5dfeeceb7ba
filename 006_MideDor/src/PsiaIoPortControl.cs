/*
 * Drives a PSIA device's digital outputs over HTTP and reads back their states. Reinitialization
 * fetches the output list and caches each output's id in list order. SetOutput maps a zero-based
 * index to one of those cached ids and posts a trigger body. GetOutputsStates reads the separate
 * status resource and numbers only the output-type ports, from zero. Reinitialization must
 * therefore run before SetOutput; GetOutputsStates does not use the cache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;


internal class PsiaIoPortControl : DigitalOutputsControllerBase
{

    /// <summary>
    /// {0} receives "high" or "low"; the pulse duration is fixed in the template, so every trigger
    /// request sends the same value.
    /// </summary>
    private const string msgMaskXmlTemplate = @"<IOPortData xmlns=""urn:psialliance-org""><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>";

    /// <summary>
    /// Cached output ids in the order the device listed them; a list position is the outputIndex
    /// passed to SetOutput.
    /// </summary>
    private readonly List<string> _outputsIds = new List<string>();

    private readonly CgiWebClient _requestSender = new CgiWebClient(false);
    #region constructors
    public PsiaIoPortControl(ConnectionParameters conParams) :
        base(conParams)
    {
        // Declared here because this class overrides GetOutputsStates.
        Capabilities.OutputsStatesRequestSupported = true;
    }

    #endregion
    /// <summary>
    /// Virtual prefix for every URL this class builds, so a subclass can move all three resources
    /// at once.
    /// </summary>
    public virtual string RootPath
    {
        get { return "/PSIA"; }
    }

    public override void Reinitialization()
    {
        string commandPath = RootPath + "/System/IO/outputs";
        RequestSettings webClient = new RequestSettings(ConParams, commandPath);
        var request = WebRequestFactory.CreateGetRequest(webClient);

        // An empty or null response skips parsing and leaves the id cache as it was.
        string result = _requestSender.DownloadString(request, null, null, null);
        if (!string.IsNullOrEmpty(result))
        {
            XDocument xml = XDocument.Parse(result);

            if (xml.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }
            XNamespace ns = xml.Root.GetDefaultNamespace();

            foreach (var channelElement in xml.Root.Elements())
            {
                // Each child of the root gives its first "id" descendant in the root's default
                // namespace; First throws InvalidOperationException when a child has none.
                _outputsIds.Add(channelElement.Descendants(ns + "id").First().Value);
            }
        }
    }

    public override void SetOutput(int outputIndex, int state)
    {
        // An index outside the cached ids throws ArgumentOutOfRangeException, as does any index
        // before Reinitialization has filled the list.
        var id = _outputsIds[outputIndex];
        // Only 1 means high; 0, 2 or -1 all send "low".
        var signalLevel = state == 1 ? @"high" : @"low" ;
        string bodyString = string.Format(msgMaskXmlTemplate, signalLevel);

        string portPath = string.Format(@"{0}/System/IO/outputs/{1}/trigger", RootPath, id);
        RequestSettings webClient = new RequestSettings(ConParams, portPath);
        WebRequestData webPost = new WebRequestData(bodyString, Encoding.UTF8);
        var webRequest = WebRequestFactory.CreatePostRequest(webClient);
        string result = _requestSender.DownloadString(webRequest, webPost, null, null);
        // A failed trigger is only logged; the caller gets no exception or result.
        if (string.IsNullOrEmpty(result))
        {
            ErrorLogger.LogError("1EF1385E-352F-4E38-857E-5E5DD3A072A2");
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        List<DigitalPort> ports = new List<DigitalPort>();
        string portPath = RootPath + @"/System/IO/status";
        RequestSettings webClient = new RequestSettings(ConParams, portPath);
        var webRequest = WebRequestFactory.CreateGetRequest(webClient);

        string result = _requestSender.DownloadString(webRequest, null, null, null);

        if (!string.IsNullOrEmpty(result))
        {
            XDocument xml = XDocument.Parse(result);

            if (xml.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }
            XNamespace ns = xml.Root.GetDefaultNamespace();

            int index = 0;

            // The index counts output ports only, so with statuses input, output, output the two
            // outputs become ports 0 and 1.
            foreach (var channelElement in xml.Root.Elements(ns + "IOPortStatus"))
            {
                if (channelElement.Descendants(ns + "ioPortType").FirstOrDefault() != null && channelElement.Descendants(ns + "ioPortType").First().Value == "output")
                {
                    // Only the exact text "inactive" gives 0; any other ioState, or a missing one,
                    // gives 1.
                    ports.Add(new DigitalPort(index, channelElement.Descendants(ns + "ioState").FirstOrDefault() != null && channelElement.Descendants(ns + "ioState").First().Value == "inactive" ? 0 : 1));
                    index++;
                }
            }
        }
        return ports;
    }

}
