/*
 * Drives a PSIA camera's digital outputs over HTTP. LoadOutputIds reads the outputs list and
 * stores each output's id in response order. SetOutputState treats a zero-based output number as
 * an index into that list and sends a trigger for it. GetOutputsStates reads the IO status and
 * numbers, from zero, only the ports whose type is output.
 */
using System.Xml.Linq;
using Gardalor.IpDevices.IO;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Diagnostic.Logging;
using Basic.Exceptions;
using System.Linq;
using System.Text;

internal class PsiaIoPortController : IoDeviceBase
{
	/// <summary>
	/// The {0} slot receives "high" or "low"; the pulse duration is fixed in the body for every
	/// call.
	/// </summary>
	private const string _pulseContentFormat = "<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>";

	private readonly List<string> _outputIdsArr = new List<string>();
	private readonly CameraWebClient _httpHelper = new CameraWebClient(false);

	public PsiaIoPortController(ConnectionParameters conParams)
		: base(conParams)
	{
		DeviceCapabilities.OutputsStatesRequestSupported = true;
	}

	/// <summary>
	/// Ids are appended to _outputIdsArr. An empty response leaves the list unchanged, and any
	/// child of the root without an id element makes First throw.
	/// </summary>
	public override void LoadOutputIds()
	{
		var reqUri = "/PSIA/System/IO/outputs";
		var conParams = new PsiaRequest(ConParams, reqUri);
		var webReq = HttpHelper.constructGetWebRequest(conParams);
		var outputsData = _httpHelper.SendHttpRequest(webReq);

		if (!string.IsNullOrEmpty(outputsData))
		{
			var xdoc = XDocument.Parse(outputsData);
			if (xdoc.Root == null)
				throw new ParsingException("Ошибка при чтении xml");
			var ns = xdoc.Root.GetDefaultNamespace();
			var outputs = xdoc.Root.Elements();
			foreach (var output in outputs)
				_outputIdsArr.Add(output.Descendants(ns + "id").First().Value);
		}
	}

	public override void SetOutputState(int outputNum, int stateVal)
	{
		// LoadOutputIds must run first; an outputNum at or past the number of loaded ids throws.
		// Any stateVal other than 1 sends "low".
		var outputId = _outputIdsArr[outputNum];
		var outputState = stateVal == 1 ? "high" : "low";
		var content = string.Format(_pulseContentFormat, outputState);

		var rUri = string.Format("/PSIA/System/IO/outputs/{0}/trigger", outputId);
		var httpCon = new PsiaRequest(ConParams, rUri);

		var data = new RequestBody(content, Encoding.UTF8);
		var webReq = HttpHelper.constructPutDeleteWebRequest(httpCon);
		var setStateResult = _httpHelper.SendHttpRequest(webReq, data);
		// An empty reply is only logged, so the caller sees no failure.
		if (string.IsNullOrEmpty(setStateResult))
			ErrorLogger.LogMessage("1EF1385E-352F-4E38-857E-5E5DD3A072A2");
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		var outputData = new List<DigitalPort>();

		var reqUri = "/PSIA/System/IO/status";
		var httpCon = new PsiaRequest(ConParams, reqUri);
		var webReq = HttpHelper.constructGetWebRequest(httpCon);
		var response = _httpHelper.SendHttpRequest(webReq);
		if (!string.IsNullOrEmpty(response))
		{
			var xdoc = XDocument.Parse(response);
			if (xdoc.Root == null)
				throw new ParsingException("Ошибка при чтении xml");
			var ns = xdoc.Root.GetDefaultNamespace();
			var elemOut = xdoc.Root.Elements(ns + "IOPortStatus");
			// Only output ports advance i. For example, statuses input, output (active), output
			// (inactive) give port 0 = 1 and port 1 = 0. A missing ioState also gives 1, because
			// only "inactive" yields 0.
			int i = 0;
			foreach (var elem in elemOut)
				if (elem.Descendants(ns + "ioPortType").FirstOrDefault() != null && elem.Descendants(ns + "ioPortType").First().Value == "output")
				{
					outputData.Add(new DigitalPort(i, elem.Descendants(ns + "ioState").FirstOrDefault() != null && elem.Descendants(ns + "ioState").First().Value == "inactive" ? 0 : 1));
					++i;
				}
		}

		return outputData;
	}
}
