/*
 * Drives the digital outputs of a Vivotek camera through its dido CGI scripts, using HTTP GET
 * requests built from the connection parameters. SetOutput writes one output. GetOutputsStates
 * parses the text reply of getdo.cgi into DigitalPort entries. Both go through the shared
 * CgiWebClient.
 */
using Gardalor.IpDevices.Cameras;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Gardalor.IpDevices.IO
{
    public class VivotekDigitalIoController : IoDeviceBase
    {
        private readonly CgiWebClient httpClient = new CgiWebClient(false);

        public VivotekDigitalIoController(ConnectionParameters conParams) : base(conParams)
        {
            Capabilities.OutputsStatesRequestSupported = true;
        }

        public override void SetOutput(int outputNumber, int outputValue)
        {
            // For example, output 1 with value 0 requests /cgi-bin/dido/setdo.cgi?do1=0. The reply
            // text is read but not checked.
            RequestSettings request = new RequestSettings(this.ConParams, string.Format("/cgi-bin/dido/setdo.cgi?do{0}={1}", outputNumber, outputValue));
            WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
            string respString = this.httpClient.DownloadString(webRequest);
        }

        public override List<DigitalPort> GetOutputsStates()
        {
            List<DigitalPort> ports = new List<DigitalPort>();
            RequestSettings request = new RequestSettings(this.ConParams, string.Format("/cgi-bin/dido/getdo.cgi"));
            WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
            string respString = this.httpClient.DownloadString(webRequest);

            // Each "doN = V" pair anywhere in the reply becomes a port; for example, "do1=1" gives
            // DigitalPort(1, 1). A reply with no pairs gives an empty list.
            var matches = Regex.Matches(respString, @"do(?<doNumber>\d+)\s*=\s*(?<doValue>\d+)");
            foreach (Match match in matches)
            {
                int portValue = Basic.ConvertHelper.StringToInt(match.Groups["doValue"].Value, 0);
                int portNumber = Basic.ConvertHelper.StringToInt(match.Groups["doNumber"].Value, 0);
                ports.Add(new DigitalPort(portNumber, portValue));
            }
            return ports;
        }
    }
}
