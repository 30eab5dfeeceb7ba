using PlateRecognition.Commands;
using PlateRecognition.Common;
using System;
using System.Threading.Tasks;


/// <summary>
/// Adds one car group to the data store; every failure becomes an error result rather than an
/// exception.
/// </summary>
class AddGroupCommandExecutor : CommandExecutor
{
    protected async override System.Threading.Tasks.Task<CarCommandResult> CommandExecute(CarCommand carCommand, CommandContext commandExecutionContext)
    {
        try
        {
            if (commandExecutionContext.IsDisconnected)
            {
                // Disconnected store: flagged so the caller shows the error, and the store is
                // never touched.
                return new CarCommandResult(isException: true, exceptionShouldBeDisplayed: true);
            }
            else
            {
                AddGroupCommand addGroupCommand = (AddGroupCommand)carCommand;
                await commandExecutionContext.DataContext.AddCarGroup(addGroupCommand.CarGroup);
                return new CarCommandResult();
            }

        }
        catch (Exception ex)
        {
            // Failures are logged with the command text and returned without the display flag.
            PlateRecognitionCommon.Logger.LogInfoException(ex, carCommand.ToString());
            return new CarCommandResult(isException: true);

        }
    }
}
