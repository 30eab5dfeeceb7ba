/*
 * Drives a device's digital outputs through the PSIA HTTP interface rooted at PsiaRootPath.
 * ConfigureCapabilities fetches the output list and stores each port's id in document order, so an
 * output number is simply an index into _outputPortIds. SetOutputState turns that index into a
 * port id and PUTs an XML trigger body set to high or low. GetOutputsStates reads the I/O status
 * document on its own and numbers output ports from zero in the order they appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

class IoPortControl : DigitalOutputsControllerBase
{
    /// <summary>
    /// {0} takes high or low, and the pulseDuration value is fixed in the template for every
    /// request.
    /// </summary>
    private const string
        SetOutputStateXmlFormat = "<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>";

    public IoPortControl(ConnectionParameters conParams)
        : base(conParams)
    {
        OutputsCapabilities.OutputsStatesRequestSupported = true;
    }

    public virtual string PsiaRootPath
    {
        get { return "/PSIA"; }
    }

    public override void ConfigureCapabilities()
    {
        string url = PsiaRootPath + "/System/IO/outputs";
        var request = new RequestSettings(ConParams, url);

        var webRequest = WebRequestFactory.CreateGetRequest(request);
        // A null or empty reply leaves the id list as it is. Ids are appended, and the list is not
        // cleared here.
        string res = _requester.SendRequest(webRequest, null, null, null);

        if (!String.IsNullOrEmpty(res))
        {
            var doc = XDocument.Parse(res);

            if (doc.Root == null) throw new ParsingException("Ошибка при чтении xml");
            var ns = doc.Root.GetDefaultNamespace();

            foreach (var x in doc.Root.Elements())
            {
                // Each root child counts as one output, and its first id descendant in the default
                // namespace is stored. First throws if a child has no such element.
                _outputPortIds.Add(x.Descendants(ns + "id").First().Value);
            }
        }
    }

    public override void SetOutputState(int outputNumber, int state)
    {
        // Requires ConfigureCapabilities to have filled the list first. An index outside the list
        // throws ArgumentOutOfRangeException.
        string portId = _outputPortIds[outputNumber];
        // Only 1 means high; 0, 2 or any other value sends low.
        string val = state == 1 ? "high" : "low";

        string xmlSetStateOutput = string.Format(SetOutputStateXmlFormat, val);
        string url = string.Format("{0}/System/IO/outputs/{1}/trigger", PsiaRootPath, portId);

        var request = new RequestSettings(ConParams, url);
        var postStream = new RequestBody(xmlSetStateOutput, Encoding.UTF8);

        var webRequest = WebRequestFactory.CreatePutRequest(request);
        string content = _requester.SendRequest(webRequest, postStream, null, null);

        if (String.IsNullOrEmpty(content))
        {
            Logger.LogError(@"1EF1385E-352F-4E38-857E-5E5DD3A072A2");
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        var ports = new List<DigitalPort>();

        string url = PsiaRootPath + "/System/IO/status";
        var request = new RequestSettings(ConParams, url);

        var webRequest = WebRequestFactory.CreateGetRequest(request);
        string res = _requester.SendRequest(webRequest, null, null, null);

        if (!String.IsNullOrEmpty(res))
        {
            var doc = XDocument.Parse(res);

            if (doc.Root == null) throw new ParsingException("Ошибка при чтении xml");
            var ns = doc.Root.GetDefaultNamespace();

            // i advances only for output ports, so inputs are skipped in the numbering. For
            // example, statuses input, output, output give ports 0 and 1.
            int i = 0;
            var elements = doc.Root.Elements(ns + "IOPortStatus");
            foreach (var x in elements)
            {
                if (x.Descendants(ns + "ioPortType").First() != null
                    && x.Descendants(ns + "ioPortType").First().Value == "output")
                {
                    // The state is 0 only for the exact text inactive; any other ioState value
                    // gives 1.
                    ports.Add(new DigitalPort(i,
                        x.Descendants(ns + "ioState").First() != null &&
                        x.Descendants(ns + "ioState").First().Value == "inactive"
                            ? 0
                            : 1));
                    i++;
                }
            }
        }

        return ports;
    }

    private readonly List<string> _outputPortIds = new List<string>();

    private readonly HttpRequester _requester = new HttpRequester(false);
}
