/*
 * Controls and reads relay outputs through the /PSIA IO REST paths. Reinitialization lists the
 * outputs and caches their ids in document order. SetOutput maps a zero-based index to one of
 * those ids and sends a PUT trigger with the desired level, while GetOutputsStates reads the IO
 * status document and reports each output's level. All requests go through one CgiWebClient
 * session, built from the connection parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Basic.Exceptions;
using Basic.Remote.ExceptionLoggers.EventLog;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
  internal class PsiaOutputController : DigitalOutputsControllerBase
  {
    /// <summary>
    /// Filled by Reinitialization in document order; SetOutput indexes into it, so Reinitialization must
    /// run first.
    /// </summary>
    private readonly List<String> outputIds = new List<String>();
    private readonly CgiWebClient httpSession = new CgiWebClient(false);

    public PsiaOutputController(ConnectionParameters connectionParameters): base(connectionParameters)
    {
      // Tells the host that GetOutputsStates may be called for this device.
      Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Root of every request path. Because it is virtual, a derived class can return another root,
    /// and all three requests follow it.
    /// </summary>
    public virtual string GetBasePath()
    {
      return "/PSIA";
    }
    public override void Reinitialization()
    {
     // <IOPorts version="1.0" xmlns="urn:psialliance-org">
     //     <IOPort version="1.0">
     //         <id>1</id>
     //         <outputState>high</outputState>
     //     </IOPort>
     // </IOPorts>

      var outputsPath = GetBasePath() + "/System/IO/outputs";

      var request = WebRequestFactory.CreateGetRequest(
        new RequestSettings(
          ConParams, outputsPath));

      // An empty response leaves outputIds empty, and any later SetOutput call then fails
      // with an index error.
      var response = httpSession.DownloadString(request, null);

      //Разбираем
      if (!string.IsNullOrEmpty(response))
      {
        var document = XDocument.Parse(response);
        if (document.Root == null)
          throw new ParsingException("Error reading XML");

        var ns = document.Root.GetDefaultNamespace();

        foreach (var port in document.Root.Elements())
        {
          // Takes the first id under each root child, so outputIds[0] is the first output listed.
          outputIds.Add(port.Descendants(ns + "id").First().Value);
        }
      }
    }

    public override void SetOutput(int outputIndex, int state)
    {
      var outputId = outputIds[outputIndex];

      // Only state 1 drives the output high; 0 and any other value send low.
      var stateText = (state == 1) ? "high" : "low";

      var body =
        $"<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{stateText}</outputState><pulseDuration>15000</pulseDuration></IOPortData>";

      // Example: with outputIds ["1", "2"], SetOutput(1, 1) sends a PUT to
      // /PSIA/System/IO/outputs/2/trigger with outputState high.
      var triggerPath = GetBasePath() + "/System/IO/outputs/" + outputId + "/trigger";
      var cgiRequest = new RequestSettings(
        ConParams, triggerPath);
      var requestBody = new WebRequestData(body, Encoding.UTF8);
      var webRequest = WebRequestFactory.CreatePutRequest(cgiRequest);

      // An empty or null reply to the PUT is logged as an error, and no exception is raised.
      if (string.IsNullOrEmpty(httpSession.DownloadString(webRequest, requestBody)))
      {
        ErrorLogger.LogError("1EF1385E-352F-4E38-857E-5E5DD3A072A2");
      }
    }

    public override List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates()
    {
      var states = new List<Gardalor.IpDevices.IO.DigitalPort>();

      var statusPath = GetBasePath() + "/System/IO/status";

      var request = WebRequestFactory.CreateGetRequest(
        new RequestSettings(
          ConParams, statusPath));

      var response = httpSession.DownloadString(request, null);

      //Разбираем
      if (!string.IsNullOrEmpty(response))
      {
        var document = XDocument.Parse(response);
        if (document.Root == null)
          throw new ParsingException("Error reading XML");

        var ns = document.Root.GetDefaultNamespace();

        var outputIndex = 0;
        // Only IOPortStatus children of the root are examined, and outputIndex counts outputs
        // alone, so inputs listed in between do not shift the indexes.
        foreach (var portStatus in document.Root.Elements(ns + "IOPortStatus"))
        {
          // The ioPortType comparison is exact and case-sensitive.
          if (portStatus.Descendants(ns + "ioPortType").First() != null
              && portStatus.Descendants(ns + "ioPortType").First().Value == "output")
          {
            // Level is 0 only when ioState is exactly inactive; any other text, such as active,
            // reports 1.
            states.Add(new Gardalor.IpDevices.IO.DigitalPort(outputIndex,
                                                                            (portStatus.Descendants(ns + "ioState").First() != null
                                                                             && portStatus.Descendants(ns + "ioState")
                                                                                           .First().Value == "inactive")
                                                                              ? 0
                                                                              : 1));
            outputIndex++;
          }
        }
      }

      // An empty reply yields an empty list.
      return states;
    }
  }
}
