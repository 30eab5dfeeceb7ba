using System;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;

namespace FaceRecognition.Server.Common
{
    class GetGroupsCommandHandler : CommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCore(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                // The replica check runs before the session check, so a replica without a session
                // still reports isReplApplyMaster true, telling the caller to apply the request on
                // the master.
                if (context.IsReplServer)
                {
                    return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isError: true, isReplApplyMaster: true);
                }
                if (session == null)
                {
                    return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isError: true, isReplApplyMaster: false);
                }
                return new GetGroupsCommandResult(
                    context.FaceRecorder.GetGroups().ToArray(),
                    isError: false,
                    isReplApplyMaster: false);
            }
            catch (Exception ex)
            {
                // Every failure, including a throwing GetGroups, yields an empty array with
                // isError true rather than a partial list.
                LogManager.LogException(ex, command.ToString());
                return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isError: true, isReplApplyMaster: false);
            }
        }
    }

    class GetPersonsCommandHandler : CommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCore(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                if (context.IsReplServer)
                {
                    return new GetPersonsCommandResult(Array.Empty<FaceRecord>(), isError: true, isReplApplyMaster: true);
                }
                if (session == null)
                {
                    return new GetPersonsCommandResult(Array.Empty<FaceRecord>(), isError: true, isReplApplyMaster: false);
                }
                return new GetPersonsCommandResult(
                    context.FaceRecorder.GetPersons().ToArray(),
                    isError: false,
                    isReplApplyMaster: false);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new GetPersonsCommandResult(Array.Empty<FaceRecord>(), isError: true, isReplApplyMaster: false);
            }
        }
    }

    /// <summary>
    /// Declares no ExecuteCore override, so it only has what CommandExecutor provides.
    /// </summary>
    class GetRecordCommandHandler : CommandExecutor
    {
    }

    class RemoveGroupsCommandHandler : CommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCore(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                // For removals the second argument carries the replica flag, matching
                // isReplApplyMaster in the get handlers.
                if (context.IsReplServer)
                {
                    return new FaceCommandResult(true, true, null);
                }
                if (session == null)
                {
                    return new FaceCommandResult(true, false, null);
                }

                // A command of any other type throws InvalidCastException here, which the catch
                // logs and turns into an error result.
                var removeGroupsCommand = (RemoveGroupsCommand)command;

                // Requested ids that match no existing group are dropped silently, so an empty or
                // unknown list still reports success.
                var groups = context.FaceRecorder.GetGroups().
                    Where(x => removeGroupsCommand.Groups.Contains(x.Id)).ToList();

                await context.FaceRecorder.RemoveGroups(groups);
                return new FaceCommandResult(false, false, null);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new FaceCommandResult(true, false, null);
            }
        }
    }

    class RemovePersonsCommandHandler : CommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCore(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                if (context.IsReplServer)
                {
                    return new FaceCommandResult(true, true, null);
                }
                if (session == null)
                {
                    return new FaceCommandResult(true, false, null);
                }

                var removePersonsCommand = (RemovePersonsCommand)command;

                // Only persons already stored are passed to RemoveFaces; requested ids with no
                // matching record are skipped here without error.
                var persons = context.FaceRecorder.GetPersons().
                    Where(x => removePersonsCommand.PersonIds.Contains(x.Id)).ToList();

                await context.FaceRecorder.RemoveFaces(persons);

                // Loops over every requested id, not just the matched persons, so stored data is
                // removed even for an id with no face record. Runs only after RemoveFaces
                // completes; if that throws, no person data is removed.
                foreach (var id in removePersonsCommand.PersonIds)
                    context.PersonDataManager.RemovePersonData(id);

                return new FaceCommandResult(false, false, null);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new FaceCommandResult(true, false, null);
            }
        }
    }
}
