/*
 * Drives a camera's digital outputs over PSIA HTTP XML. LoadOutputIds reads the output list and
 * keeps each output's id in document order. SetOutputState uses a zero-based index into that list
 * to PUT a trigger request, so LoadOutputIds must run first. GetOutputsStates reads the I/O status
 * document and reports only output ports, numbered from zero in the order they appear.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Basic.Exceptions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

internal class PsiaIoPortController : IoDeviceBase
{
    /// <summary>
    /// Body template in which the only placeholder is the state text; the pulse duration is always
    /// sent as 15000.
    /// </summary>
    private const string outputsRequest = "<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>";
    /// <summary>
    /// Filled by LoadOutputIds; index n holds the id of the n-th output element.
    /// </summary>
    private readonly List<string> _channelIds = new List<string>();
    private readonly CameraHttpClient _requestFactory = new CameraHttpClient(false);

    public PsiaIoPortController(ConnectionParameters conParams) : base(conParams)
    {
        features.OutputsStatesRequestSupported = true;
    }

    public override void LoadOutputIds()
    {
        var outputChannelStatusDescriptor = new PsiaRequest(ConParams, "/PSIA/System/IO/outputs");
        var getOutputsWR = WebRequestFactory.GetHttpWebRequest(outputChannelStatusDescriptor);
        var outputsResp = _requestFactory.SendRequest(getOutputsWR);
        // An empty or null response leaves the list unchanged, and no error is raised.
        if (!string.IsNullOrEmpty(outputsResp))
        {
            var root = XDocument.Parse(outputsResp);

            if (root.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }

            var ns = root.Root.GetDefaultNamespace();
            foreach (var node in root.Root.Elements())
            {
                // First() throws if an output element has no id descendant.
                _channelIds.Add(node.Descendants(ns + "id").First().Value);
            }
        }
    }

    public override void SetOutputState(int num, int state)
    {
        // Throws if num is outside the loaded list, including when LoadOutputIds has not run.
        var chId = _channelIds[num];
        // Only state 1 means "high"; every other value, such as 0 or 2, sends "low".
        var outputState = state == 1 ? "high" : "low";
        var putData = string.Format(outputsRequest, outputState);
        var factory = new PsiaRequest(ConParams, $"/PSIA/System/IO/outputs/{chId}/trigger");
        var parameters = new WebRequestParameters(putData, Encoding.UTF8);
        var wr = WebRequestFactory.GetPutWebRequest(factory);

        var response = _requestFactory.SendRequest(wr, parameters);
        // A null or empty reply is logged as a critical error; no exception is thrown.
        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.AddCriticalError("1EF1385E-352F-4E38-857E-5E5DD3A072A2");
        }
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        var result = new List<DigitalPort>();
        var outputStatusDescriptor = new PsiaRequest(ConParams, "/PSIA/System/IO/status");
        var getOutputsWR = WebRequestFactory.GetHttpWebRequest(outputStatusDescriptor);
        var outputsResp = _requestFactory.SendRequest(getOutputsWR);
        if (!string.IsNullOrEmpty(outputsResp))
        {
            var root = XDocument.Parse(outputsResp);
            if (root.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }

            var ns = root.Root.GetDefaultNamespace();
            // The port number counts outputs only, so an input entry does not use up a number.
            var id = 0;
            foreach (var state in root.Root.Elements(ns + "IOPortStatus"))
            {
                if (state.Descendants(ns + "ioPortType").FirstOrDefault() != null && state.Descendants(ns + "ioPortType").First().Value == "output")
                {
                    // Only an explicit "inactive" gives 0; any other value, or a missing ioState
                    // element, gives 1.
                    result.Add(new DigitalPort(id, state.Descendants(ns + "ioState").FirstOrDefault() != null && 
                        state.Descendants(ns + "ioState").First().Value == "inactive" ? (byte)0 : (byte)1));
                    id++;
                }
            }
        }
        return result;
    }


}
