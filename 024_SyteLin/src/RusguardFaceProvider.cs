/*
 * Adapts a RusGuard client to the external face provider interface: it pages through employees,
 * loads the employee group tree, and looks up single persons and groups by id. GetGroupsAsync
 * walks the group tree and records each group's parent in a shared dictionary.
 * FindPersonWithPhotoByIdAsync reads that dictionary to build the person's chain of group ids, so
 * the groups must be loaded first. A person's photos are fetched one by one and returned as Base64
 * strings, and client errors in the fetch methods are rethrown wrapped in ExternalSystemException.
 */
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;
using global::MiteNo;
using global::CalraTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

class RusGuardFaceProvider : IDisposable, IExternalFaceProvider
{
    private readonly RusGuardClient _rusGuardClient;
    private readonly string _connectionId;
    private readonly string _synchronizationAdditionalInfo = $"{Localization.Strings.Plugins.Integration.RusGuard.FaceSync.SynchronizationAdditionalInfo}";
    /// <summary>
    /// Maps each group id to its parent's id, with null for top-level groups;
    /// TraverseEmployeeGroupTree writes it and FindPersonWithPhotoByIdAsync reads it.
    /// </summary>
    private readonly Dictionary<string, string> _parentGroupIdDict = new Dictionary<string, string>();
    public RusGuardFaceProvider(RusGuardClient rusGuardClient, string connectionId)
    {
        _rusGuardClient = rusGuardClient;
        _connectionId = connectionId;
    }

    public void Dispose()
    {
        // The session for _connectionId is closed before the client itself is disposed.
        _rusGuardClient.Disconnect(_connectionId);
        _rusGuardClient.Dispose();
    }
    public Task<int> GetPersonsCountAsync()
    {
        // No count is queried from RusGuard; int.MaxValue is reported instead, so the real end of
        // the list shows only as a short or empty page.
        return Task.FromResult(int.MaxValue);
    }
    public async Task<IEnumerable<ExternalPersonDescription>> GetPersonsAsync(int offset, int portionSize)
    {
        try
        {
            var externalPersons = new List<ExternalPersonDescription>();
            // Only offsets on a page boundary are served: offset 50 with portionSize 20 gives an
            // empty list, while offset 40 maps to page index 2. A portionSize of zero throws
            // DivideByZeroException, which the catch wraps.
            if (offset % portionSize != 0) { return externalPersons; }

            var pageIndex = offset / portionSize;
            var acsEmployeesResponse = await _rusGuardClient.GetAcsEmployeesAsync(pageIndex, portionSize, EmployeeSortedColumn.FullName, SortOrder.None, false, new string[0], false, string.Empty);
            foreach (var item in acsEmployeesResponse.GetAcsEmployeesResult.Employees)
            {
                // The RusGuard employee ID becomes the external id, and every person gets the same
                // additional info text and sync id.
                var externalPersonDescription = new ExternalPersonDescription(item.ID, item.FirstName, item.SecondName, item.LastName, _synchronizationAdditionalInfo, MiteNoDefenition.FaceSyncId.ToString());
                externalPersons.Add(externalPersonDescription);
            }
            return externalPersons;
        }
        catch (Exception ex)
        {
            throw new ExternalSystemException("Error while getting persons list from Rusguard", ex);
        }
    }
    public async Task<ExternalPersonDescriptionWithPhoto> FindPersonWithPhotoByIdAsync(string externalId)
    {
        try
        {
            var acsEmployeeFullResponse = await _rusGuardClient.GetAcsEmployeeAsync(externalId);
            var person = acsEmployeeFullResponse.GetAcsEmployeeResult;
            // A removed employee is reported as not found by returning null.
            if (person.IsRemoved)
            {
                return null;
            }
            // Starts with the person's own group and climbs the parent links until a top-level
            // group's null parent. For example, group A under B under root C gives the list A, B,
            // C.
            var groupIds = new List<string>();
            groupIds.Add(person.EmployeeGroupID);
            // If a group id has no dictionary entry, the indexer throws KeyNotFoundException. This
            // happens, for example, when groups were never loaded through GetGroupsAsync.
            var parentGroupId = _parentGroupIdDict[person.EmployeeGroupID];
            while (parentGroupId != null)
            {
                groupIds.Add(parentGroupId);
                parentGroupId = _parentGroupIdDict[parentGroupId];
            }

            var photoList = await GetPersonPhotos(externalId);

            var personWithPhoto = new ExternalPersonDescriptionWithPhoto(externalId, person.FirstName, person.SecondName, person.LastName, _synchronizationAdditionalInfo, MiteNoDefenition.FaceSyncId.ToString(), groupIds, photoList);
            return personWithPhoto;

        }
        catch (KeyNotFoundException ex)
        {
            throw new ExternalSystemException("Error: RusGuard group hierarchy structure not initiated previously.", ex);
        }
        catch (Exception ex)
        {
            throw new ExternalSystemException("Error getting full person info with photos from Rusguard", ex);
        }

    }
    public async Task<int> GetGroupsCountAsync()
    {
        try
        {
            var groupsResponse = await _rusGuardClient.GetAcsEmployeeGroupsAsync();
            // Counts only the top-level array, while GetGroupsAsync also returns the nested
            // groups.
            var groupsCount = groupsResponse.GetAcsEmployeeGroupsResult.Length;
            return groupsCount;
        }
        catch (Exception ex)
        {
            throw new ExternalSystemException("Error while getting groups list from Rusguard", ex);
        }
    }
    /// <summary>
    /// offset and portionSize are not used. Each call fetches the whole tree and rewrites the
    /// parent dictionary.
    /// </summary>
    public async Task<IEnumerable<ExternalGroupDescription>> GetGroupsAsync(int offset, int portionSize)
    {
        try
        {
            var groupsResponse = await _rusGuardClient.GetAcsEmployeeGroupsAsync();
            var groups = groupsResponse.GetAcsEmployeeGroupsResult;
            var transformedGroups = new List<ExternalGroupDescription>();

            TraverseEmployeeGroupTree(groups, null, transformedGroups);
            return transformedGroups;
        }
        catch (Exception ex)
        {
            throw new ExternalSystemException("Error while getting groups list from Rusguard", ex);
        }
    }

    private void TraverseEmployeeGroupTree(AcsEmployeeGroup[] employeeGroups, string parentGroupId, List<ExternalGroupDescription> externalGroups)
    {
        // An empty child array ends the recursion for that branch.
        if (employeeGroups.Length == 0) { return; }

        foreach (var group in employeeGroups)
        {
            var externalGroup = new ExternalGroupDescription(group.ID, group.Name, false, MiteNoDefenition.FaceSyncId.ToString());
            externalGroups.Add(externalGroup);
            // Depth-first pre-order: each group is added before its children. Overwriting keeps
            // ids seen again current, but ids no longer returned keep their old entries.
            _parentGroupIdDict[group.ID] = parentGroupId;
            TraverseEmployeeGroupTree(group.EmployeeGroups, group.ID, externalGroups);
        }
    }
    public async Task<ExternalGroupDescriptionWithColor> FindGroupByIdAsync(string externalId)
    {
        try
        {
            var acsEmployeesGroupResponse = await _rusGuardClient.GetAcsEmployeeGroupAsync(externalId);
            var fullGroupInformation = acsEmployeesGroupResponse.GetAcsEmployeeGroupResult;
            if (fullGroupInformation.IsRemoved) { return null; }
            // Every group gets the same fixed colour string.
            var groupResponse = new ExternalGroupDescriptionWithColor(externalId, fullGroupInformation.Name, false, MiteNoDefenition.FaceSyncId.ToString(), "FF123456");
            return groupResponse;

        }
        catch (Exception ex)
        {
            throw new ExternalSystemException("Error while getting full group info from Rusguard", ex);
        }

    }

    private async Task<List<string>> GetPersonPhotos(string externalId)
    {
        // Photo info for all employees is fetched and then filtered to this person. Each photo
        // then costs one more client call.
        var acsEmployeePhotosInfosResponse = await _rusGuardClient.GetAcsEmployeePhotoInfosAsync(false);
        var employeesPhotosInfos = acsEmployeePhotosInfosResponse.GetAcsEmployeePhotoInfosResult;
        var personPhotosBase64List = new List<string>();
        // A person with no photo info entry gets an empty list. If there are duplicate entries,
        // First uses the first match.
        if (!employeesPhotosInfos.Any(i => i.Id == externalId)) return personPhotosBase64List;

        var personPhotosInfos = employeesPhotosInfos.First(i => i.Id == externalId).Photos;

        foreach (var photo in personPhotosInfos)
        {
            var photoId = photo.PhotoNumber;
            var photoResponse = await _rusGuardClient.GetAcsEmployeePhotoAsync(externalId, photoId);
            // The raw photo bytes are Base64-encoded and kept in the order of the Photos
            // collection.
            var photoBase64 = Convert.ToBase64String(photoResponse.GetAcsEmployeePhotoResult);
            personPhotosBase64List.Add(photoBase64);
        }

        return personPhotosBase64List;
    }
}
