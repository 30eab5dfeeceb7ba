/*
 * Returns all car groups from the context's record provider as an array in a
 * GetGroupsCommandResult. Cancellation and exceptions return the same result type, holding an
 * empty array and failure flags.
 */
using PlateRecognition.Commands;
using PlateRecognition.Common;
using System;
using System.Linq;
using System.Threading.Tasks;


class GetGroupsCommandExecutor : CarCommandExecutor
{
    protected async override System.Threading.Tasks.Task<CarCommandResult> CommandExecute(CarCommand carCommand, CarCommandContext commandExecutionContext)
    {
        try
        {
            if (commandExecutionContext.IsCancelled)
            {
                // Cancellation also sets the module-loading failure flag. The exception path below
                // logs the error and sets only the command failure.
                return new GetGroupsCommandResult(new CarGroup[] { }, isCommandFail: true, isModuleLoadingFail: true);
            }
            else
            {
                return new GetGroupsCommandResult(commandExecutionContext.CarRecordProvider.GetGroups().ToArray());
            }

        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, carCommand.ToString());
            return new GetGroupsCommandResult(new CarGroup[] { }, isCommandFail: true);

        }
    }
}
