using System;
using System.Collections.Generic;
using AutoVPRSPlugin.Database;

namespace AutoVPRSPlugin.Core.Commands.Database
{
    // The car catalogue's commands as the file window's DbClient and DatabaseCommandProcessor send them to a
    // recognition channel, and their answers (the same set as the face catalogue's, 038 DBCommon.cs, for cars).

    /// <summary>A catalogue command; its id ties a change to the reload the other channels are told to do.</summary>
    [Serializable]
    public abstract class DatabaseCommand
    {
        public Guid Id;

        protected DatabaseCommand()
        {
            Id = Guid.NewGuid();
        }
    }

    [Serializable]
    public class ReloadCarsCacheCmd : DatabaseCommand
    {
        public ReloadCarsCacheCmd(Guid id)
        {
            Id = id;
        }
    }

    [Serializable]
    public class ReloadGroupsCacheCmd : DatabaseCommand
    {
        public ReloadGroupsCacheCmd(Guid id)
        {
            Id = id;
        }
    }

    [Serializable]
    public class AddGroupsCmd : DatabaseCommand
    {
        public List<DBGroup> Groups;

        public AddGroupsCmd(List<DBGroup> groups)
        {
            Groups = groups;
        }
    }

    [Serializable]
    public class RemoveGroupsCmd : DatabaseCommand
    {
        public List<Guid> Groups;

        public RemoveGroupsCmd(List<Guid> groups)
        {
            Groups = groups;
        }
    }

    [Serializable]
    public class UpdateGroupsCmd : DatabaseCommand
    {
        public List<DBGroup> Groups;

        public UpdateGroupsCmd(List<DBGroup> groups)
        {
            Groups = groups;
        }
    }

    [Serializable]
    public class GetGroupsCmd : DatabaseCommand
    {
    }

    [Serializable]
    public class AddCarsCmd : DatabaseCommand
    {
        public List<DbCar> Cars;

        public AddCarsCmd(List<DbCar> cars)
        {
            Cars = cars;
        }
    }

    [Serializable]
    public class UpdateCarsCmd : DatabaseCommand
    {
        public List<DbCar> Cars;

        public UpdateCarsCmd(List<DbCar> cars)
        {
            Cars = cars;
        }
    }

    [Serializable]
    public class RemoveCarsCmd : DatabaseCommand
    {
        public List<Guid> CarIds;

        public RemoveCarsCmd(List<Guid> ids)
        {
            CarIds = ids;
        }
    }

    /// <summary>A page of the catalogue: the cars the filter matches (none: all), from offset, at most count (0: all).</summary>
    [Serializable]
    public class GetCarsCmd : DatabaseCommand
    {
        public DbFilter Filter;
        public int Offset;
        public int Count;

        public GetCarsCmd(DbFilter filter, int offset, int count)
        {
            Filter = filter;
            Offset = offset;
            Count = count;
        }
    }

    [Serializable]
    public class DatabaseCommandResult
    {
        public bool IsOk;

        public DatabaseCommandResult(bool isOk)
        {
            IsOk = isOk;
        }
    }

    [Serializable]
    public class GetGroupsCmdResult : DatabaseCommandResult
    {
        public List<DBGroup> Groups;

        public GetGroupsCmdResult(List<DBGroup> groups) : base(true)
        {
            Groups = groups;
        }
    }

    /// <summary>The answer to adding or updating cars: whether their plates' patterns were built.</summary>
    [Serializable]
    public class CarsCmdResult : DatabaseCommandResult
    {
        public bool IsPatternBuilt;

        public CarsCmdResult(bool isOk, bool isPatternBuilt) : base(isOk)
        {
            IsPatternBuilt = isPatternBuilt;
        }
    }

    [Serializable]
    public class GetCarsCmdResult : DatabaseCommandResult
    {
        public List<DbCar> Persons;
        public bool CanBeExteneded;

        public GetCarsCmdResult(List<DbCar> persons, bool canBeExteneded) : base(true)
        {
            Persons = persons;
            CanBeExteneded = canBeExteneded;
        }
    }
}
