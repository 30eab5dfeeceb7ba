/*
 * Handles a POST that deletes a list of cameras and then deletes every user group left with no
 * rights on any remaining channel, together with that group's users. Post reads the camera IDs and
 * uses TakeOnlyExistingCameras to split them into existing and unknown IDs. It then removes each
 * existing camera's channel and its bindings entry. Only after that does it call
 * RemoveUserGroupsWithoutCameras, which scans the bindings already reduced by those removals. The
 * result reports the removed cameras, the removed user names and the IDs that were not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects;
using ConfigStorage.Rest.Configure.Objects.Channels;
using Newtonsoft.Json;

internal class RemoveCamerasAndUsersResource : RestResourceBase
{
    private static readonly IMcLogger Logger = ErrorReporter.GetLogger("RemoveCamerasAndTheirUsersResource");

    public override object Post(CommonConfig commonConfig, string requestBody)
    {
        List<Guid> camerasIds = JsonConvert.DeserializeObject<RemoveCamerasDto>(requestBody).CamerasIds;
        ChannelsConfig channelsConfig = commonConfig.ChannelsConfig;
        // camerasIds is replaced by the existing subset, so the removal loop and RemovedCameras
        // never contain unknown IDs; those IDs appear only in NotFoundCameras.
        camerasIds = TakeOnlyExistingCameras(camerasIds, channelsConfig, out List<Guid> nonexistentCamerasIds);
        var removedUserNames = new List<String>();

        // When none of the requested cameras exists, the group cleanup is skipped and
        // RemovedUserNames stays empty.
        if (camerasIds.Any())
        {
            foreach (Guid cameraId in camerasIds)
            {
                channelsConfig.RemoveSecChannel(cameraId);
                // The bindings entry must go before the group scan; a group that had rights only
                // on this camera would otherwise be kept.
                commonConfig.ChannelsBindings.Remove(cameraId);
            }
            removedUserNames = RemoveUserGroupsWithoutCameras(commonConfig);
        }
        return new RemovedUsersAndCamerasDto
        {
            RemovedCameras = camerasIds,
            RemovedUserNames = removedUserNames,
            NotFoundCameras = nonexistentCamerasIds
        };
    }

    /// <summary>
    /// Keeps the input order and splits by HasSecChannel: for [A, B] where only A exists, it
    /// returns [A] and sets nonexistentCamerasIds to [B], which is also logged.
    /// </summary>
    private static List<Guid> TakeOnlyExistingCameras(List<Guid> camerasIds, ChannelsConfig channelsConfig, out List<Guid> nonexistentCamerasIds)
    {
        var existingCamerasIds = new List<Guid>();
        nonexistentCamerasIds = new List<Guid>();

        foreach (Guid cameraId in camerasIds)
        {
            if (channelsConfig.HasSecChannel(cameraId))
            {
                existingCamerasIds.Add(cameraId);
            }
            else
            {
                nonexistentCamerasIds.Add(cameraId);
            }
        }

        if (nonexistentCamerasIds.Any())
        {
            Logger.LogInfo($"Could not find cameras with IDs: {String.Join(", ", nonexistentCamerasIds)}");
        }

        return existingCamerasIds;
    }

    private static List<String> RemoveUserGroupsWithoutCameras(CommonConfig commonConfig)
    {
        List<UserGroup> userGroups = commonConfig.UserGroups.ToList();
        var removedUserNames = new List<String>();
        // The group of the user named "root" is never deleted; First throws if no user has that
        // name.
        Guid rootGroupId = commonConfig.Users.First(user => user.Name == "root").Group.Id;
        Dictionary<Guid, ChannelBindings> channelBindings = commonConfig.ChannelsBindings;

        var groupsToDeleteList = new List<UserGroup>();
        foreach (UserGroup userGroup in userGroups)
        {
            if (userGroup.Id == rootGroupId)
                continue;
            // A group is kept if at least one binding leaves it real-time, archive or configure
            // access. It is queued for deletion if every remaining binding forbids all three, or
            // if no bindings remain at all.
            var channelsOfThisGroup = channelBindings.Keys.Where(channelId => !channelBindings[channelId].IsRealTimeForbidden(userGroup) 
                || !channelBindings[channelId].IsArchiveForbidden(userGroup) 
                || !channelBindings[channelId].IsConfigureForbidden(userGroup)).ToList();
            if (channelsOfThisGroup.Any())
                continue;
            groupsToDeleteList.Add(userGroup);
        }
        var groupsToDelete = new HashSet<Guid>(groupsToDeleteList.Select(group => group.Id));
        // Users are removed before their groups, and ToList takes a snapshot first so RemoveUser
        // does not change the sequence being enumerated.
        foreach (User userToRemove in commonConfig.Users.Where(user => groupsToDelete.Contains(user.Group.Id)).ToList())
        {
            commonConfig.RemoveUser(userToRemove);
            removedUserNames.Add(userToRemove.Name);
        }
        foreach (UserGroup groupToRemove in groupsToDeleteList)
        {
            commonConfig.RemoveUserGroup(groupToRemove);
        }

        return removedUserNames;
    }
}
