using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;
using PlateRecognition.Commands;
using PlateRecognition.Common;

/// <summary>
/// The server side of the file window's catalogue commands (070 DbClient/DatabaseCommandProcessor): each is carried out
/// as the analyst's car commands on the same catalogue, cars as CarRecords, groups as CarGroups.
/// </summary>
static class DatabaseCatalogCommandHandler
{
    public static async Task<DatabaseCommandResult> ExecuteAsync(DatabaseCommand command, ICarCommandChannel channel)
    {
        // The catalogue is read from the database on each command: a reload has nothing to refresh here.
        if (command is ReloadCarsCacheCmd || command is ReloadGroupsCacheCmd)
            return new DatabaseCommandResult(true);

        if (command is GetGroupsCmd)
        {
            var groups = await channel.ExecuteCommandAsync(new GetGroupsCommand()) as GetGroupsCommandResult;
            if (groups == null || groups.IsCommandFail)
                return new DatabaseCommandResult(false);
            return new GetGroupsCmdResult(groups.Groups.Select(ToDbGroup).ToList());
        }
        if (command is GetCarsCmd)
        {
            var get = (GetCarsCmd)command;
            var records = await channel.ExecuteCommandAsync(new GetRecordsComand()) as GetRecordsComandResult;
            if (records == null || records.IsCommandFail)
                return new DatabaseCommandResult(false);
            var cars = records.Records.Select(ToDbCar).Where(car => Matches(car, get.Filter)).ToList();
            // Count 0 asks for every car from the offset on.
            var page = cars.Skip(get.Offset).Take(get.Count > 0 ? get.Count : int.MaxValue).ToList();
            return new GetCarsCmdResult(page, get.Offset + page.Count < cars.Count);
        }

        var changes = new List<CarCommand>();
        if (command is AddGroupsCmd)
            changes.AddRange(((AddGroupsCmd)command).Groups.Select(g => (CarCommand)new AddGroupCommand(ToCarGroup(g))));
        else if (command is UpdateGroupsCmd)
            changes.AddRange(((UpdateGroupsCmd)command).Groups.Select(g => (CarCommand)new UpdateGroupCommand(ToCarGroup(g))));
        else if (command is RemoveGroupsCmd)
            changes.AddRange(((RemoveGroupsCmd)command).Groups.Select(id => (CarCommand)new RemoveGroupCommand(new CarGroup { Id = id })));
        else if (command is AddCarsCmd)
            changes.AddRange(((AddCarsCmd)command).Cars.Select(c => (CarCommand)new AddRecordCommand(ToCarRecord(c))));
        else if (command is UpdateCarsCmd)
            changes.AddRange(((UpdateCarsCmd)command).Cars.Select(c => (CarCommand)new UpdateRecordCommand(ToCarRecord(c))));
        else if (command is RemoveCarsCmd)
            changes.AddRange(((RemoveCarsCmd)command).CarIds.Select(id => (CarCommand)new RemoveRecordCommand(new CarRecord { Id = id })));
        else
            return new DatabaseCommandResult(false);

        var isOk = true;
        foreach (var change in changes)
        {
            var result = await channel.ExecuteCommandAsync(change);
            isOk &= result != null && !result.IsCommandFail;
        }
        // A plate needs no pattern built from it: a stored car is ready to be identified.
        if (command is AddCarsCmd || command is UpdateCarsCmd)
            return new CarsCmdResult(isOk, isOk);
        return new DatabaseCommandResult(isOk);
    }

    private static bool Matches(DbCar car, DbFilter filter)
    {
        if (filter == null)
            return true;
        Func<string, string, bool> like = (value, part) =>
            string.IsNullOrEmpty(part) || (value ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        return (filter.Id == Guid.Empty || car.Id == filter.Id)
               && like(car.SourcePlateString, filter.PlateString) && like(car.OwnerLastName, filter.LastName)
               && like(car.OwnerFirstName, filter.FirstName) && like(car.OwnerPatronymic, filter.Patronymic)
               && like(car.AdditionalInfo, filter.AdditionalInfo) && like(car.CarVinCode, filter.CarVinCode)
               && like(car.CarBrand, filter.CarBrand) && like(car.CarColor, filter.CarColor)
               && (filter.Groups == null || filter.Groups.Count == 0 || car.GroupsIds.Any(filter.Groups.Contains));
    }

    private static DBGroup ToDbGroup(CarGroup group)
    {
        var result = new DBGroup { Id = group.Id, Name = group.Name, IsAlarm = group.Intercept, IsBarrierAccess = group.OpenBarrier };
        result.SetColor(group.Color);
        return result;
    }

    private static CarGroup ToCarGroup(DBGroup group)
    {
        return new CarGroup(group.Id, group.Name, group.GetNativeColor(), group.IsAlarm, group.IsBarrierAccess);
    }

    private static DbCar ToDbCar(CarRecord record)
    {
        return new DbCar
        {
            Id = record.Id, SourcePlateString = record.LicensePlateNumber, OwnerLastName = record.CarOwnerSecondName,
            OwnerFirstName = record.CarOwnerFirstName, OwnerPatronymic = record.CarOwnerThirdName, CarBrand = record.CarModel,
            CarColor = record.CarColor, AdditionalInfo = record.AdditionalInfo, GroupsIds = record.Groups.Select(g => g.Id).ToList()
        };
    }

    private static CarRecord ToCarRecord(DbCar car)
    {
        return new CarRecord
        {
            Id = car.Id, LicensePlateNumber = car.SourcePlateString, CarOwnerSecondName = car.OwnerLastName,
            CarOwnerFirstName = car.OwnerFirstName, CarOwnerThirdName = car.OwnerPatronymic, CarModel = car.CarBrand,
            CarColor = car.CarColor, AdditionalInfo = car.AdditionalInfo,
            Groups = car.GroupsIds.Select(id => new CarGroup { Id = id }).ToList()
        };
    }
}
