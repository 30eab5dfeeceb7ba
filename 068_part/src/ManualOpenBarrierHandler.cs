/*
 * Queues a barrier-up event on the context's barrier event writer, but only while the context
 * reports manual control; otherwise the command does nothing.
 */
using System;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using PlateRecognition.Commands;
using PlateRecognition.Common;

internal class ManualOpenBarrierHandler : CarCommandExecutor
{
  protected override async Task<CarCommandResult> CommandExecute(CarCommand command, CarCommandContext context)
  {
    try
    {
      if (context.IsManualControl)
      {
        var cmdUpBarrierEvent = new CmdUpBarrierEvent("Manual Open: Gardalor Client", false);
        context.BarrierEventWriter.Enqueue(cmdUpBarrierEvent);
      }
      // Returns (false, false) whether or not an event was queued, while an exception gives (true,
      // false).
      return new CarCommandResult(false, false);
    }
    catch (Exception e)
    {
      PlateRecognitionCommon.Logger.LogInfoException(e, command.ToString());
      return new CarCommandResult(true, false);
    }
  }
}
