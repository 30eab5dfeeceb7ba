/*
 * Chooses, from a set of profiles, the one whose pixel count is closest to a requested resolution,
 * and exposes its name as a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices.Util;

[Obsolete("Устарело от 01.10.2014. Следует использовать выбор профилей на камере")]
public class ProfileSelector
{
    #region Fields

    IEnumerable<ProfileItemBase> _profiles;

    #endregion

    #region Properties

    public IEnumerable<ProfileItemBase> Profiles
    {
        get
        {
            return _profiles;
        }
        set
        {
            _profiles = value;
        }
    }

    #endregion

    public ProfileSelector(IEnumerable<ProfileItemBase> profiles)
    {
        Profiles = profiles;
    }

    public string GetProfileToken(Resolution defaultSize)
    {
        return FindClosestProfile(defaultSize).ProfileName;
    }

    public ProfileItemBase FindClosestProfile(Resolution defaultSize) 
    {
        // Distance is the absolute difference in width times height. For 1280x720 (921600), the
        // candidates 1920x1080 (off by 1152000) and 640x480 (off by 614400) yield 640x480. Only a
        // strictly smaller distance replaces the pick, so ties keep the earlier profile.
        var defaultPixcount = defaultSize.Width * defaultSize.Height;

        // First throws InvalidOperationException on an empty sequence, and Profiles is enumerated
        // twice, once here and once in the loop.
        ProfileItemBase subProfile = Profiles.First();

        var minArea = Math.Abs(subProfile.Size.Width * subProfile.Size.Height - defaultPixcount);

        foreach (var profile in Profiles)
        {
            var area = Math.Abs(profile.Size.Width * profile.Size.Height - defaultPixcount);

            if (area < minArea)
            {
                minArea = area;
                subProfile = profile;
            }
        }

        return subProfile;
    }
}
