/*
 * Adds the car record carried by an add-record command through the context's record provider. A
 * cancelled context or any exception gives a failed result instead, and the exception is logged
 * with the command's text.
 */
using PlateRecognition.Commands;
using PlateRecognition.Common;
using System;
using System.Threading.Tasks;


class AddRecordCommandExecutor : CarCommandExecutor
{
    protected async override System.Threading.Tasks.Task<CarCommandResult> CommandExecute(CarCommand carCommand, CarCommandContext commandExecutionContext)
    {
        try
        {
            if (commandExecutionContext.IsCancelled)
            {
                // A cancelled context is reported as both a command failure and a module-loading
                // failure, and the provider is never called.
                return new CarCommandResult(isCommandFail: true, isModuleLoadingFail: true);
            }
            else
            {
                AddRecordCommand addRecordCommand = (AddRecordCommand)carCommand;
                await commandExecutionContext.CarRecordProvider.AddRecordAsync(addRecordCommand.CarRecord);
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
