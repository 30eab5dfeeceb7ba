/*
 * Commands and results for managing recognizable persons, their groups, face patterns and
 * portraits. Each command is a serializable data holder whose constructor stores its arguments by
 * reference. The result types derive from FaceCommandResult and add the returned data. Most
 * results here default ErrorMessage to an empty string, but PersonsCommandResult defaults it to
 * null like the base, so checks on the message should handle both. The add and update person
 * commands share the same three-part payload of record, patterns and raw index bytes.
 */
using System;
using System.Collections.Generic;
using FaceRecognition.Common;

namespace FaceRecognition.Commands
{
    // ********************************************               addPeople

    [Serializable]
    [GardalorSerializable]
    public class AddGroupsCommand : FaceCommand
    {
        /// <summary>
        /// Создаваемые группы.
        /// </summary>
        public List<FaceGroup> Groups;

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list show through; Groups
        /// is also a writable field and can be replaced after construction.
        /// </summary>
        public AddGroupsCommand(List<FaceGroup> groups)
        {
            Groups = groups;
        }
    }

    /// <summary>
    /// Carries a new person as three parts: the record, its face patterns, and a list of index byte
    /// arrays with one array per index.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class AddPersonCommand : FaceCommand
    {
        public readonly FaceRecord Person;
        public readonly FacePatterns FacePatterns;
        public readonly List<byte[]> Indices;

        public AddPersonCommand(FaceRecord person, FacePatterns facePatterns, List<byte[]> indices)
        {
            Person = person;
            FacePatterns = facePatterns;
            Indices = indices;
        }
    }

    // ********************************************               getFacePatterns

    [Serializable]
    [GardalorSerializable]
    public class GetFacePatternsCommand : FaceCommand
    {
        /// <summary>
        /// Ids of the persons whose face patterns are requested.
        /// </summary>
        public List<Guid> PersonPersonIds;

        public GetFacePatternsCommand(List<Guid> personIds)
        {
            PersonPersonIds = personIds;
        }
    }

    /// <summary>
    /// Maps each person id to its FacePatterns; because ids are dictionary keys, a person appears
    /// at most once.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GetFacePatternsCommandResult : FaceCommandResult
    {
        public Dictionary<Guid, FacePatterns> FacePatternsMap;

        public GetFacePatternsCommandResult(Dictionary<Guid, FacePatterns> facePatternsMap, bool isCommandFail = false,
            bool isModuleLoadingFail = false, string errorMessage = "") : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            FacePatternsMap = facePatternsMap;
        }
    }

    // ********************************************               getGroups

    [Serializable]
    [GardalorSerializable]
    public class GetGroupsCommand : FaceCommand
    {
        public GetGroupsCommand()
        {
                
        }
    }

    // ********************************************               getGroupsResult

    [Serializable]
    [GardalorSerializable]
    public class GetGroupsCommandResult : FaceCommandResult
    {
        /// <summary>
        /// A fixed-length array of groups, unlike the lists used by the group commands.
        /// </summary>
        public readonly FaceGroup[] Groups;

        public GetGroupsCommandResult(FaceGroup[] groups,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = "") : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            Groups = groups;
        }
    }

    // ********************************************               getPeople

    [Serializable]
    [GardalorSerializable]
    public class GetPersonsCommand : FaceCommand
    {
        public GetPersonsCommand()
        {
                
        }
    }

    /// <summary>
    /// Keys are person ids, so each person appears at most once and lookup by id needs no scan.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GetPersonsCommandResult : FaceCommandResult
    {
        public readonly Dictionary<Guid, FaceRecord> Persons;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="persons">Ключ - это id person.</param>
        public GetPersonsCommandResult(Dictionary<Guid, FaceRecord> persons,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = "") : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            Persons = persons;
        }
    }

    // ********************************************               getPortrait

    [Serializable]
    [GardalorSerializable]
    public class GetPortraitsCommand : FaceCommand
    {
        /// <summary>
        /// Ids of the persons whose portraits are wanted; GetPortraitsCommandResult likewise keys
        /// its images by person id.
        /// </summary>
        public readonly List<Guid> PersonIds;

        public GetPortraitsCommand(List<Guid> ids)
        {
            PersonIds = ids;
        }
    }

    // ********************************************               .Result

    [Serializable]
    [GardalorSerializable]
    public class PersonsCommandResult : FaceCommandResult
    {
        /// <summary>
        /// Adds nothing to the base type beyond the flags and message; its ErrorMessage default is
        /// null, unlike the empty string used by the other results in this file.
        /// </summary>
        public PersonsCommandResult(bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {

        }
    }

    // ********************************************               removeGroups

    [Serializable]
    [GardalorSerializable]
    public class RemoveGroupsCommand : FaceCommand
    {
        /// <summary>
        /// Список id удаляемых групп.
        /// </summary>
        public readonly List<Guid> Groups;

        /// <summary>
        /// Removal goes by group id only, while AddGroupsCommand and UpdateGroupsCommand carry
        /// whole FaceGroup objects.
        /// </summary>
        public RemoveGroupsCommand(List<Guid> groups)
        {
            Groups = groups;
        }
    }

    // ********************************************               removePeople

    [Serializable]
    [GardalorSerializable]
    public class RemovePersonsCommand : FaceCommand
    {
        /// <summary>
        /// Ids of the persons to remove, stored as the caller's list reference.
        /// </summary>
        public readonly List<Guid> PersonIds;
        
        public RemovePersonsCommand(List<Guid> ids)
        {
            PersonIds = ids;
        }
    }

    /// <summary>
    /// Same payload as AddGroupsCommand, but the field is readonly, so the list reference cannot be
    /// swapped after construction.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class UpdateGroupsCommand : FaceCommand
    {
        public readonly List<FaceGroup> Groups;

        public UpdateGroupsCommand(List<FaceGroup> groups)
        {
            Groups = groups;
        }
    }

    /// <summary>
    /// Holds the same record, patterns and index bytes as AddPersonCommand, each stored as passed.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class UpdatePersonCommand : FaceCommand
    {
        public readonly FaceRecord Person;
        public readonly FacePatterns FacePatterns;
        public readonly List<byte[]> Indices;

        public UpdatePersonCommand(FaceRecord person, FacePatterns facePatterns, List<byte[]> indices)
        {
            Person = person;
            FacePatterns = facePatterns;
            Indices = indices;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class GetPortraitsCommandResult : FaceCommandResult
    {
        public readonly Dictionary<Guid, ImageCompressed24Bit> Portraits;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="portraits">Ключ - это id person.</param>
        public GetPortraitsCommandResult(Dictionary<Guid, ImageCompressed24Bit> portraits, 
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = "") : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            Portraits = portraits;
        }
    }
}
