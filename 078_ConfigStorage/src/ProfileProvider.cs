/*
 * Builds the list of viewing profiles a user group may see from the common configuration. Each sec
 * map assigned to the group becomes a Profile only if at least one enabled camera bound to that
 * map allows the group either real-time or archive viewing. A kept profile copies the map's id,
 * name and grid type and gets one cell per channel binding that references the map, with the
 * camera id and its index in that map.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.Profiles;

class ProfileProvider
{
    private readonly CommonConfig _config;

    public ProfileProvider(CommonConfig config)
    {
        _config = config;
    }

    public IEnumerable<Profile> GetProfiles(UserGroup userGroup)
    {
        var result = new List<Profile>();
        
        foreach (var secMap in _config.GetUsersGroupSecMaps(userGroup.Id))
        {
            if (!IsSecMapCamerasAllowedForUser(secMap, userGroup))
                continue;
            
            var profile = CreateProfile(secMap);
            result.Add(profile);
        }
        
        return result;
    }

    /// <summary>
    /// Stops at the first qualifying camera; a map with no bound cameras, or only disabled or fully
    /// forbidden ones, returns false.
    /// </summary>
    private bool IsSecMapCamerasAllowedForUser(SecMap secMap, UserGroup userGroup)
    {
        foreach (var pair in _config.ChannelsBindings)
        {
            var binding = pair.Value;
            if (!binding.MapContainsSecMap(secMap))
                continue;

            var cameraId = pair.Key;
            if (_config.ChannelsConfig.GetChannel(cameraId).IsDisabled)
                continue;

            // Either permission is enough: a camera with real-time forbidden but archive allowed
            // still keeps the map.
            var realtimeAllowed = !binding.IsRealTimeForbidden(userGroup);
            var archiveAllowed = !binding.IsArchiveForbidden(userGroup);

            if (realtimeAllowed || archiveAllowed)
                return true;
        }

        return false;
    }

    private Profile CreateProfile(SecMap secMap)
    {
        var profile = new Profile
        {
            Id = secMap.Id,
            Name = secMap.Name,
            GridType = secMap.GridType,
            Cells = new List<ProfileCell>()
        };
        
        // Cells follow the enumeration order of ChannelsBindings, and neither channel state nor
        // permissions are checked here.
        foreach (var pair in _config.ChannelsBindings)
        {
            // If a binding lists the same map more than once, only the first entry's index is
            // used.
            var secMapPair = pair.Value.MapsList.FirstOrDefault(pair2 => pair2.secMap.Id == secMap.Id);
            if (secMapPair == null)
                continue;
            
            var cameraId = pair.Key;
            var profileCell = new ProfileCell
            {
                Position = secMapPair.index,
                CameraId = cameraId
            };
            
            profile.Cells.Add(profileCell);
        }

        return profile;
    }
}
