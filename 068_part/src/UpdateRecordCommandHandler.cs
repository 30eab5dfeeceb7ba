/*
 * Runs an UpdateRecordCommand against the context's record provider; a cancelled context returns
 * before any provider call, and exceptions are logged with the command text instead of being
 * thrown on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PlateRecognition.Commands;
using PlateRecognition.Common;

internal class UpdateRecordCommandHandler : CarCommandExecutor {
    protected override async Task<CarCommandResult> CommandExecute(CarCommand command, CarCommandContext context) {
        try {
            if (context.IsCancelled) {
                return new CarCommandResult(true, true);
            }

            // A command of any other type makes this cast throw, and the catch below handles it.
            var updateCommand = (UpdateRecordCommand)command;
            await context.CarRecordProvider.DeleteRecordAsync(updateCommand.CarRecord);

            return new CarCommandResult(false, false);
        } catch (Exception e) {
            PlateRecognitionCommon.Logger.LogInfoException(e, command.ToString());
            return new CarCommandResult(true, false);
        }
    }
}
