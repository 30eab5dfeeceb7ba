/*
 * Maps command types to executor types and builds a new executor instance by reflection each time
 * one is requested for a command.
 */
using PlateRecognition;
using PlateRecognition.Commands;
using System;
using System.Collections.Generic;

class CommandExecutorFactory
{
    /// <summary>
    /// Each value must be castable to CarCommandExecutor, because GetExecutor casts the object it
    /// creates.
    /// </summary>
    private readonly Dictionary<Type, Type> _executors = new Dictionary<Type, Type>();

    public CommandExecutorFactory()
    {
        _executors.Add(typeof(GetGroupsCommand), typeof(GetGroupsCommandExecutor));
        _executors.Add(typeof(AddGroupCommand), typeof(AddGroupCommandExecutor));
        _executors.Add(typeof(RemoveGroupCommand), typeof(RemoveGroupHandler));
        _executors.Add(typeof(UpdateGroupCommand), typeof(UpdateGroupHandler));
        _executors.Add(typeof(GetRecordsComand), typeof(GetRecordsCommandExecutor));
        _executors.Add(typeof(AddRecordCommand), typeof(AddRecordCommandExecutor));
        _executors.Add(typeof(RemoveRecordCommand), typeof(RemoveRecordHandler));
        _executors.Add(typeof(UpdateRecordCommand), typeof(UpdateRecordCommandHandler));
        _executors.Add(typeof(ManualOpenBarrierCommand), typeof(ManualOpenBarrierHandler));
        _executors.Add(typeof(ManualCloseBarrierCommand), typeof(ManualCloseBarrierHandler));
    }

    public CarCommandExecutor GetExecutor(CarCommand command)
    {
        Type executorType;
        // Lookup uses the exact runtime type, so a subclass of a registered command finds no entry
        // and raises CarException.
        if (!_executors.TryGetValue(command.GetType(), out executorType))
        {
            throw new CarException(string.Format("No executor for command type {0}", command));
        }

        // Calls the first public constructor with no arguments, so that constructor must take no
        // parameters.
        CarCommandExecutor executor = (CarCommandExecutor)executorType.GetConstructors()[0].Invoke(null);
        return executor;
    }
}
