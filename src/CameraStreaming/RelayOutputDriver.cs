/*
 * Reads and sets a device's relay outputs through CGI requests. ApplyCapabilities must run before
 * ReadOutputStates, since it builds the state query path from the connection settings.
 * ReadOutputStates downloads the state text and turns each "outputN=V" or "outputN:V" match into a
 * DigitalPort, while SetOutputState sends one action command for a single output.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Alarm;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
	public class RelayOutputDriver : StreamHelpers.OutputControllerBase
	{
		protected PortCgiSettings CgiSettings;

		private string outputStatePath;

		/// <summary>
		/// Captures the single digit after "output", a number and "=" or ":", ignoring case; for
		/// example "Output2 = 1" yields doValue "1".
		/// </summary>
		private readonly Regex outputValueRegex = new Regex("output\\d+\\s*(=|:)\\s*(?<doValue>\\d)", RegexOptions.IgnoreCase);

		public RelayOutputDriver(ConnectionParameters config)
			: base(config)
		{
			OutputCapabilities.OutputsStatesRequestSupported = true;
			CgiSettings = new PortCgiSettings();
		}

		public override void ApplyCapabilities()
		{
			base.ApplyCapabilities();
			outputStatePath = CgiPathBuilder.BuildPortPath(ConnectionConfig, DigitalPortType.Output, CgiSettings.GetBasePath(), CgiSettings.GetOutputPath());
		}

		public override List<Gardalor.IpDevices.IO.DigitalPort> ReadOutputStates()
		{
			WebRequest request = StreamHelpers.WebRequestFactory.CreateGetRequest(new StreamHelpers.RequestSettings(ConnectionConfig, outputStatePath));
			CgiWebClient session = new CgiWebClient(false);
			string response = session.DownloadString(request);
			// A null or empty reply is logged and gives null, not an empty list, so callers must
			// handle null.
			if (string.IsNullOrEmpty(response))
			{
				StreamHelpers.Logger.LogError("Error when receiving the state of the Beward N-Series outputs", "{6E37EC08-F21A-4CF9-8B85-A64D5ED01867}");
				return null;
			}
			List<Gardalor.IpDevices.IO.DigitalPort> list = new List<Gardalor.IpDevices.IO.DigitalPort>();
			MatchCollection matchCollection = outputValueRegex.Matches(StreamHelpers.ResponseTextHelper.Normalize(response));
			// Ports are numbered by match order from 0, not by the number in the text; a reply
			// listing only output2 gives port 0.
			int num = 0;
			foreach (Match match in matchCollection)
			{
				list.Add(new Gardalor.IpDevices.IO.DigitalPort(num, StreamHelpers.IntParser.Parse(match.Groups["doValue"].Value, 0)));
				num++;
			}
			return list;
		}

		public override void SetOutputState(int index, int value)
		{
			// The output index is 0-based here but sent 1-based: index 0 with value 1 sends
			// action=1:\.
			WebRequest request = StreamHelpers.WebRequestFactory.CreateGetRequest(new StreamHelpers.RequestSettings(ConnectionConfig, $"{CgiSettings.GetOutputPath()}?action={index + 1}:{GetSignalSymbol(value)}"));
			CgiWebClient session = new CgiWebClient(false);
			session.DownloadString(request);
		}

		/// <summary>
		/// Maps 0 to "/" and 1 to "\"; any other value throws NotSupportedException while the path
		/// is built, so no request is sent. Being virtual, it lets a subclass use other symbols.
		/// </summary>
		protected virtual string GetSignalSymbol(int value)
		{
			switch (value)
			{
			case 0:
				return "/";
			case 1:
				return "\\";
			default:
				throw new NotSupportedException("Unknown Signal at the output");
			}
		}
	}
}
