/*
 * Turns an XML I/O port status document into digital input states for the base helper. Each child
 * of the root whose ioPortType is input is reported through AddCurrentDigitalInput, with level 1
 * when ioState is active and 0 otherwise.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Basic.Device.Alarm;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Exceptions;
  using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
  internal class PsiaDigitalInputsHelper : DigitalInputsHelperBase<String>
  {
    public PsiaDigitalInputsHelper(Action<int, int> onInputChanged): base(onInputChanged)
    {
    }

    protected override void _ProcessDigitalInputsData(string data)
    {
      // Counts inputs only, starting from 0, and ignores the id in the XML: ports listed as
      // output, input (active), input (inactive) yield (0,1) then (1,0).
      var inputIndex = 0;
      //<IOPortStatus version="1.0" xmlns="urn:psialliance-org">
      //     <IOPort version="1.0">
      //         <id>1</id>
      //         <ioPortType>input</ioPortType>
      //         <ioState>inactive</ioState>
      //         <triggerDuration>0</triggerDuration>
      //     </IOPort>
      // </IOPortStatus>

      //Разбираем
      var document = XDocument.Parse(data);
      if (document.Root == null)
        throw new ParsingException("Error reading XML");

      var ns = document.Root.GetDefaultNamespace();

      foreach (var port in document.Root.Elements())
      {
        // Both comparisons ignore case. A port without an ioPortType or ioState element makes
        // First throw.
        if (port.Descendants(ns + "ioPortType").First().Value.Equals("input", StringComparison.InvariantCultureIgnoreCase))
        {
          if (port.Descendants(ns + "ioState").First().Value.Equals("active", StringComparison.InvariantCultureIgnoreCase))
          {
            AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(inputIndex, 1));
          }
          else
          {
            AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(inputIndex, 0));
          }
          inputIndex++;
        }
      }
    }

  }
}
