/*
 * Adds the car group carried by an add-group command through the context's record provider. It
 * returns a plain result on success. A cancelled context or any exception gives a failed result,
 * and the exception is logged with the command's text.
 */
using PlateRecognition.Commands;
using PlateRecognition.Common;
using System;
using System.Threading.Tasks;


class AddGroupCommandExecutor : CarCommandExecutor
{
    protected async override System.Threading.Tasks.Task<CarCommandResult> CommandExecute(CarCommand carCommand, CarCommandContext commandExecutionContext)
    {
        try
        {
            if (commandExecutionContext.IsCancelled)
            {
                // Cancellation returns before the provider is called and flags both a command
                // failure and a module-loading failure.
                return new CarCommandResult(isCommandFail: true, isModuleLoadingFail: true);
            }
            else
            {
                AddGroupCommand addGroupCommand = (AddGroupCommand)carCommand;
                await commandExecutionContext.CarRecordProvider.AddGroupAsync(addGroupCommand.CarGroup);
                return new CarCommandResult();
            }

        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, carCommand.ToString());
            return new CarCommandResult(isCommandFail: true);

        }
    }
}
