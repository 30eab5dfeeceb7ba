using System;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using PlateRecognition.Commands;
using PlateRecognition.Common;

internal class ManualCloseBarrierHandler : CommandExecutor
{
  protected override async Task<CarCommandResult> ExecuteAsync(CarCommand command, CommandContext context)
  {
    try
    {
      // With no barrier, nothing is queued, but the same (false, false) result is returned as when
      // the close event is queued.
      if (context.IsBarrierAvailable)
      {
        var cmdDownBarrierEvent = new CmdDownBarrierEvent("Manual Close: Gardalor Client", false);
        context.BarrierEvents.Enqueue(cmdDownBarrierEvent);
      }
      return new CarCommandResult(false, false);
    }
    catch (Exception e)
    {
      // Exceptions are logged with the command text and returned as (true, false), unlike the
      // retry result.
      PlateRecognitionCommon.Logger.LogInfoException(e, command.ToString());
      return new CarCommandResult(true, false);
    }
  }
}
