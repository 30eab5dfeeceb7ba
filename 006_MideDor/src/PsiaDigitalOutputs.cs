/*
 * Drives and reads the digital outputs of a device through its PSIA HTTP interface. SetOutput
 * posts an IOPortData XML body with a high or low outputState to the numbered output's trigger
 * URL. GetOutputsStates fetches the IO status resource, parses it and turns each output-type port
 * into a DigitalPort. Both methods fill the URL's authority from the same inherited field and pass
 * the same other inherited field to HttpDeviceHelper.
 */
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using System.Xml;
using Gardalor.IpDevices;
using System.Windows;
using Gardalor.IpDevices.IO;
using Newtonsoft.Json.Linq;




class PsiaDigitalOutputs : DigitalOutputsControllerBase
{

    /// <summary>
    /// Marks state queries as supported so that callers may use GetOutputsStates.
    /// </summary>
    public PsiaDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
    }




    public override void SetOutput(int outputNum, int state)
    {
        string CommandURL = string.Format("http://{0}/PSIA/System/IO/outputs/{1}/trigger", _eBDrc9FFXjocfzaHxOu7v7vtYWb, outputNum);
        string Reply;

        // Any state other than 1, including 0 and negatives, selects "low".
        if (state == 1)
        {
            XmlDocument Request = new XmlDocument();
            Request.LoadXml(string.Format("<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>", "high"));
            Reply = HttpDeviceHelper.GetTextWithOptions(_SAsvBo15DcO22FtRV4hVakxTlpF, CommandURL, Request.OuterXml, "application/xml; charset=\"UTF-8\"", Encoding.UTF8, false, true);
        }
        else
        {
            XmlDocument Request = new XmlDocument();
            Request.LoadXml(string.Format("<IOPortData xmlns=\"urn:psialliance-org\"><outputState>{0}</outputState><pulseDuration>15000</pulseDuration></IOPortData>", "low"));
            Reply = HttpDeviceHelper.GetTextWithOptions(_SAsvBo15DcO22FtRV4hVakxTlpF, CommandURL, Request.OuterXml, "application/xml; charset=\"UTF-8\"", Encoding.UTF8, false, true);
        }

        // A null or empty reply is only logged, so no exception reaches the caller.
        if (string.IsNullOrEmpty(Reply))
        {
            ErrorLogger.LogError("9F5B7665-F5BD-44FC-907D-5BDA99486B78");
        }
    }


    public override List<DigitalPort> GetOutputsStates()
    {

        List<DigitalPort> result = new List<DigitalPort>();

        string URL = string.Format("http://{0}{1}", _eBDrc9FFXjocfzaHxOu7v7vtYWb, "/PSIA/System/IO/status");
        string Reply = HttpDeviceHelper.GetTextWithOptions(_SAsvBo15DcO22FtRV4hVakxTlpF, URL, false, true, null, "\r\n", false, 15000);

        dynamic objects = _sY8HajOfbZ1MYaQlrnterNiQdNj._WMLjJjzW7jstuQJggpinUZx5hKH(Reply, true);

        // Only output ports are counted, so for a status list of input, output, output, the two
        // outputs get indexes 0 and 1, not their positions in the reply.
        int index = 0;
        foreach (dynamic el in objects.Children)
        {
            if (el.ioPortType.Element.Value == "output")
            {
                // Only the text "inactive" maps to 0, and any other state value becomes 1.
                result.Add(new DigitalPort(index, (el.ioState.Element.Value == "inactive") ? 0 : 1));
                index++;
            }
        }

        return result;
    }
}
