/*
 * Maps the host's digital-output interface onto IoStatusClient: states come from the led entries
 * of the status XML, and a write sends a toggle request built from the template that TryConnect
 * sets.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;

public class DigitalOutputController : DigitalOutputsControllerBase
{
  private readonly IoStatusClient _requestsExecutor;

  public DigitalOutputController(IoStatusClient statusClient)
  {
    _requestsExecutor = statusClient;
  }

  public override void Reinitialization()
  {
    // Throws ParsingException if the status reply is empty or has no led entries.
    var outputs = GetOutputsStates();

    Capabilities.OutputsCount = outputs.Count;
    Capabilities.OutputsStatesRequestSupported = true;
  }

  public override List<DigitalPort> GetOutputsStates()
  {
    var result = _requestsExecutor.GetStatusXml();
    return IoStatusParser.ParseOutputs(result);
  }

  public override void SetOutput(int outputNumber, int state)
  {
    _requestsExecutor.SetLed(outputNumber);
  }
}
