using System.Collections.Generic;
using Gardalor.IpDevices.IO;

public class DigitalOutputController : DigitalOutputsBase
{
  private readonly IoStatusClient _requestsExecutor;

  public DigitalOutputController(IoStatusClient statusClient)
  {
    _requestsExecutor = statusClient;
  }

  /// <summary>
  /// The output count comes from a live status read, and parsing exceptions propagate out of here.
  /// </summary>
  public override void RefreshOutputs()
  {
    var outputs = GetOutputsStates();

    Features.OutputsCount = outputs.Count;
    Features.OutputsStatesRequestSupported = true;
  }

  public override List<DigitalPort> GetOutputsStates()
  {
    var result = _requestsExecutor.GetStatusXml();
    return IoStatusParser.ParseOutputs(result);
  }

  /// <summary>
  /// The state argument is not used; only the output number is sent to the device.
  /// </summary>
  public override void SetOutputState(int outputNumber, int state)
  {
    _requestsExecutor.SetLed(outputNumber);
  }
}
