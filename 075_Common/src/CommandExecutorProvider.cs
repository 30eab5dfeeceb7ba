/*
 * Maps each concrete command type to the executor type that handles it and builds a new executor
 * instance for every request. The table is filled once in the constructor and afterwards only read
 * by CreateExecutor, which throws a FaceException for any command type it does not know.
 */
using System;
using System.Collections.Generic;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Server.Common;

class CommandExecutorProvider
{
	/// <summary>
	/// Keys are exact runtime command types, so a subclass of a registered command finds no entry.
	/// </summary>
	private readonly Dictionary<Type, Type> _executorTypes = new Dictionary<Type, Type>();

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so registering the same command type twice fails at
	/// construction.
	/// </summary>
	public CommandExecutorProvider()
	{
		_executorTypes.Add(typeof(GetGroupsCommand), typeof(GetGroupsCommandHandler));
		_executorTypes.Add(typeof(AddGroupsCommand), typeof(AddGroupsCommandHandler));
		_executorTypes.Add(typeof(RemoveGroupsCommand), typeof(RemoveGroupsCommandHandler));
		_executorTypes.Add(typeof(UpdateGroupsCommand), typeof(UpdateGroupsCommandHandler));
		_executorTypes.Add(typeof(GetPersonsCommand), typeof(GetPersonsCommandHandler));
		_executorTypes.Add(typeof(AddPersonCommand), typeof(AddPersonExecutor));
		_executorTypes.Add(typeof(UpdatePersonCommand), typeof(UpdatePersonCommandHandler));
		_executorTypes.Add(typeof(RemovePersonsCommand), typeof(RemovePersonsCommandHandler));
		_executorTypes.Add(typeof(GetPortraitsCommand), typeof(GetRecordCommandHandler));
		_executorTypes.Add(typeof(GetFacePatternsCommand), typeof(GetFacePatternsExecutor));
		// The client's visitor report (111 VisitorsReport).
		_executorTypes.Add(typeof(BuildVisitorReportCommand), typeof(BuildVisitorReportExecutor));
		// The client's face database (111 FaceDatabaseRemoteProvider) and the face report's search (FaceReportArchiveProvider).
		_executorTypes.Add(typeof(GetFaceStatusCommand), typeof(GetFaceStatusExecutor));
		_executorTypes.Add(typeof(NeedUpdateIndicesCommand), typeof(NeedUpdateIndicesExecutor));
		_executorTypes.Add(typeof(FindFaceDataCommand), typeof(FindFaceDataExecutor));
		_executorTypes.Add(typeof(FindSimilarRecordsCommand), typeof(FindSimilarRecordsExecutor));
		_executorTypes.Add(typeof(FindFaceCommand), typeof(FindFaceExecutor));
	}

	public FaceCommandExecutor CreateExecutor(FaceCommand command)
	{
		Type executorType;
		if (!_executorTypes.TryGetValue(command.GetType(), out executorType))
		{
			throw new FaceException(string.Format("No executor for command type {0}", command));
		}

		// The first reflected constructor is invoked with no arguments, so each registered
		// executor type needs a parameterless constructor as its first constructor.
		return (FaceCommandExecutor)(executorType.GetConstructors()[0].Invoke(null));
	}
}
