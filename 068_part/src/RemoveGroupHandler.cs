using System;
using System.Threading.Tasks;
using PlateRecognition.Commands;
using PlateRecognition.Common;

internal class RemoveGroupHandler : CommandExecutor
{
  protected override async Task<CarCommandResult> ExecuteAsync(CarCommand command, CommandContext context)
  {
    try
    {
      // Checked before the cast so an unavailable database yields (true, true), signalling a
      // retry, instead of touching it.
      if (context.IsDatabaseUnavailable)
      {
        return new CarCommandResult(true, true);
      }

      var removeGroupCommand = (RemoveGroupCommand)command;
      await context.Database.RemoveGroupAsync(removeGroupCommand.CarGroup);
      return new CarCommandResult(false, false);
    }
    catch (Exception e)
    {
      // Cast and database failures land here as (true, false), with no retry signalled.
      PlateRecognitionCommon.Logger.LogInfoException(e, command.ToString());
      return new CarCommandResult(true, false);
    }
  }
}
