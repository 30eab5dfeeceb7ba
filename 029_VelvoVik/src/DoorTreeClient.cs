/*
 * Builds a two-level door tree from the REST API: the doors from the root endpoint, then each door
 * group paired with its own doors. Requests run one after another, so a tree with N groups costs
 * N+2 GET calls, or two when there are no groups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelvoVik.Settings;

internal sealed class DoorTreeClient : ZallerenRestClient
{
    public DoorTreeClient(ZallerenGeneralSettings settings) : base(settings)
    {
    }

    public async Task<GroupHierarchy> LoadDoorTree()
    {
        var rootDoors = await LoadRootDoors();
        var doorGroups = await LoadDoorGroups();
        var groupNodes = new List<GroupNode>();
        // Each group's doors are awaited before the next request starts, so the nodes keep the
        // order in which the groups were returned.
        foreach (var doorGroup in doorGroups)
        {
            var groupDoors = await LoadGroupDoors(doorGroup.Id);
            var groupNode = new GroupNode
            {
                Group = doorGroup,
                Doors = groupDoors
            };
            groupNodes.Add(groupNode);
        }
        return new GroupHierarchy
        {
            Doors = rootDoors,
            Groups = groupNodes
        };
    }

    private async Task<List<NamedItem>> LoadDoorGroups() =>
        await GetObjectAsync<List<NamedItem>>("/api/v1/doorgroups");

    private async Task<List<NamedItem>> LoadRootDoors() =>
        await GetObjectAsync<List<NamedItem>>("/api/v1/doorgroups/root/doors");

    /// <summary>
    /// The numeric group id is written straight into the request path.
    /// </summary>
    private async Task<List<NamedItem>> LoadGroupDoors(int groupId) =>
        await GetObjectAsync<List<NamedItem>>($"/api/v1/doorgroups/{groupId}/doors");
}
