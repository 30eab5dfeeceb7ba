/*
 * Returns every car record from the context's record provider as an array in a
 * GetRecordsComandResult. Cancellation and exceptions return the same result type, holding an
 * empty array and failure flags.
 */
using PlateRecognition.Commands;
using PlateRecognition.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

class GetRecordsCommandExecutor : CarCommandExecutor
{
    protected async override System.Threading.Tasks.Task<CarCommandResult> CommandExecute(CarCommand carCommand, CarCommandContext commandExecutionContext)
    {
        try
        {
            if (commandExecutionContext.IsCancelled)
            {
                return new GetRecordsComandResult(new CarRecord[] { } , isCommandFail: true, isModuleLoadingFail: true);
            }
            else
            {
                // ToArray reads the provider's sequence inside the try, so errors raised while
                // enumerating it are also caught and logged.
                return new GetRecordsComandResult(commandExecutionContext.CarRecordProvider.GetRecords().ToArray());
            }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, carCommand.ToString());
            return new GetRecordsComandResult(new CarRecord[] { }, isCommandFail: true);
        }
    }
}
