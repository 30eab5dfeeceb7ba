/*
 * Base for command executors: the public Execute rejects null arguments, then passes both to the
 * subclass's CommandExecute and returns its result unchanged.
 */
using PlateRecognition.Commands;
using System.Threading.Tasks;
using System;

abstract class CarCommandExecutor
{
    protected abstract Task<CarCommandResult> CommandExecute(CarCommand carCommand, CarCommandContext commandExecutionContext);

    public async Task<CarCommandResult> Execute(CarCommand carCommand, CarCommandContext commandExecutionContext)
    {
        if (carCommand == null)
        {
            throw new ArgumentNullException("carCommand");
        }
        if (commandExecutionContext == null)
        {
            throw new ArgumentNullException("commandExecutionContext");
        }

        // Subclasses can therefore rely on a non-null command and context.
        return await CommandExecute(carCommand, commandExecutionContext);
    }
}
