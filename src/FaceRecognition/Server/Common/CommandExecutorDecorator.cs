/*
 * Five handlers each answer one face-database command: list groups, list persons, fetch portraits,
 * remove groups and remove persons. Each override of ExecuteCommandAsync first checks the event
 * context and the analyzer session, and only then touches context.FaceDatabaseProvider. A disabled
 * context gives a failed result with the module-loading flag set, and a null session gives a
 * failed result without it. Four handlers catch any exception, log it with the command's text and
 * return a failed, empty result. The portrait handler has no catch, so its exceptions reach the
 * caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;

namespace FaceRecognition.Server.Common
{
    class GetGroupsCommandHandler : FaceCommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                // The disabled check comes before the session check, so a disabled context with a
                // null session reports a module-loading failure rather than a plain command
                // failure.
                if (context.IsDisabled)
                {
                    return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isCommandFail: true, isModuleLoadingFail: true);
                }
                if (session == null)
                {
                    return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isCommandFail: true, isModuleLoadingFail: false);
                }
                return new GetGroupsCommandResult(
                    context.FaceDatabaseProvider.GetGroups().ToArray(),
                    isCommandFail: false,
                    isModuleLoadingFail: false);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new GetGroupsCommandResult(Array.Empty<FaceGroup>(), isCommandFail: true, isModuleLoadingFail: false);
            }
        }
    }

    class GetPersonsCommandHandler : FaceCommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                if (context.IsDisabled)
                {
                    return new GetPersonsCommandResult(new System.Collections.Generic.Dictionary<Guid, FaceRecord>(), isCommandFail: true, isModuleLoadingFail: true);
                }
                if (session == null)
                {
                    return new GetPersonsCommandResult(new System.Collections.Generic.Dictionary<Guid, FaceRecord>(), isCommandFail: true, isModuleLoadingFail: false);
                }
                return new GetPersonsCommandResult(
                    context.FaceDatabaseProvider.GetRecords().ToDictionary(record => record.Id),
                    isCommandFail: false,
                    isModuleLoadingFail: false);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new GetPersonsCommandResult(new System.Collections.Generic.Dictionary<Guid, FaceRecord>(), isCommandFail: true, isModuleLoadingFail: false);
            }
        }
    }

    /// <summary>
    /// Answers each asked person's portrait, from the person's stored patterns.
    /// </summary>
    class GetRecordCommandHandler : FaceCommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            var portraits = new System.Collections.Generic.Dictionary<Guid, ImageCompressed24Bit>();
            // The module-loading flag is just context.IsDisabled. For example, an enabled context
            // with a null session gives (true, false).
            if (context.IsDisabled || session == null)
                return new GetPortraitsCommandResult(portraits, true, context.IsDisabled);
            // The cast throws for any other command type. Repeated ids write the same key, so the
            // dictionary keeps one portrait per id.
            foreach (var id in ((GetPortraitsCommand)command).PersonIds)
                portraits[id] = (await context.FaceDatabaseProvider.GetPatternsAsync(id)).GetPortrait();
            return new GetPortraitsCommandResult(portraits);
        }
    }

    class RemoveGroupsCommandHandler : FaceCommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                if (context.IsDisabled)
                {
                    // Positional flags follow the order of the named ones elsewhere: command
                    // failure, then module-loading failure.
                    return new FaceCommandResult(true, true, null);
                }
                if (session == null)
                {
                    return new FaceCommandResult(true, false, null);
                }

                var removeGroupsCommand = (RemoveGroupsCommand)command;

                // Only groups that exist are kept, so requested ids with no matching group are
                // ignored rather than reported.
                var groups = context.FaceDatabaseProvider.GetGroups().
                    Where(x => removeGroupsCommand.Groups.Contains(x.Id)).ToList();

                await context.FaceDatabaseProvider.RemoveGroupsAsync(groups);
                return new FaceCommandResult(false, false, null);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, command.ToString());
                return new FaceCommandResult(true, false, null);
            }
        }
    }

    class RemovePersonsCommandHandler : FaceCommandExecutor
    {
        protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context, IFaceAnalyzer session)
        {
            try
            {
                if (context.IsDisabled)
                {
                    return new FaceCommandResult(true, true, null);
                }
                if (session == null)
                {
                    return new FaceCommandResult(true, false, null);
                }

                var removePersonsCommand = (RemovePersonsCommand)command;

                var persons = context.FaceDatabaseProvider.GetRecords().
                    Where(x => removePersonsCommand.PersonIds.Contains(x.Id)).ToList();

                // Records leave the database before the index is touched. If this call throws, the
                // index is left as it was.
                await context.FaceDatabaseProvider.RemoveRecordsAsync(persons);

                // The index is cleared for every requested id, including ids with no record. If
                // this throws partway through, the database has already changed but the result
                // still reports failure.
                foreach (var id in removePersonsCommand.PersonIds)
                    context.IndexStorage.RemovePerson(id);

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
