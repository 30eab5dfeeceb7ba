/*
 * Assembles a door tree from REST reads made through the inherited GetObjectAsync: the root doors,
 * then the list of door groups, then each group's doors. Each call is awaited before the next
 * starts, so the requests run strictly one after another.
 */
using Newtonsoft.Json;
using VelvoVik.Settings;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

internal sealed class DoorGroupClient : ZallerenRestClient
{
    public DoorGroupClient(ZallerenGeneralSettings data) :
        base(data)
    {

    }

    public async Task<DoorTree> LoadDoorTree()
    {
        var rootDoors = await GetRootDoorsAsync();

        var doorGroups = await GetDoorGroupsAsync();
        var groupDoors = new List<GroupDoorEntry>();

        // One request is made per group, so N groups cost N+2 calls in total; 3 groups mean 5
        // requests.
        foreach (var group in doorGroups)
        {
            var doors = await GetDoorsOfGroupAsync(group.Id);
            groupDoors.Add(new GroupDoorEntry { Group = group, Doors = doors });
        }

        return new DoorTree
        {
            RootDoors = rootDoors,
            GroupDoors = groupDoors
        };
    }

    private async Task<List<NamedItem>> GetRootDoorsAsync()
    {
        var rootDoors = await GetObjectAsync<List<NamedItem>>("/api/v1/doorgroups/root/doors");
        return rootDoors;
    }

    private async Task<List<NamedItem>> GetDoorsOfGroupAsync(int groupId)
    {
        // Group id 7 yields the path /api/v1/doorgroups/7/doors.
        var doors = await GetObjectAsync<List<NamedItem>>(string.Format("/api/v1/doorgroups/{0}/doors", groupId));
        return doors;
    }

    private async Task<List<NamedItem>> GetDoorGroupsAsync()
    {
        var doorGroups = await GetObjectAsync<List<NamedItem>>("/api/v1/doorgroups");
        return doorGroups;
    }
}
