/*
 * Casts the command to UpdateGroupCommand and passes its Group to the record provider's
 * DeleteGroupAsync, unless the context is already cancelled.
 */
using System;
using System.Threading.Tasks;
using PlateRecognition.Commands;
using PlateRecognition.Common;

internal class UpdateGroupHandler : CarCommandExecutor
{
  protected override async Task<CarCommandResult> CommandExecute(CarCommand command, CarCommandContext context)
  {
    try
    {
      // Cancellation is checked before the cast, so it returns (true, true) without calling the
      // provider.
      if (context.IsCancelled)
      {
        return new CarCommandResult(true, true);
      }

      // A command of another type makes this cast throw, which is logged and returns (true,
      // false).
      var updateGroupCommand = (UpdateGroupCommand)command;
      await context.CarRecordProvider.DeleteGroupAsync(updateGroupCommand.Group);
      return new CarCommandResult(false, false);
    }
    catch (Exception e)
    {
      PlateRecognitionCommon.Logger.LogInfoException(e, command.ToString());
      return new CarCommandResult(true, false);
    }
  }
}
