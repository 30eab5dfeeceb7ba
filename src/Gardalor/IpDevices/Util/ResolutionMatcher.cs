using System;
using System.Collections.Generic;

namespace Gardalor.IpDevices.Util
{
    /// <summary>
    /// Picks, among a camera's video profiles, the one whose frame size is nearest the wanted one (the Ubiquiti driver,
    /// when the channel asks for a resolution of its own): nearest by area, the first profile on a tie, as 003's
    /// ProfileSelector picks a profile.
    /// </summary>
    public class ResolutionMatcher
    {
        private readonly IEnumerable<VideoProfile> _profiles;

        public ResolutionMatcher(IEnumerable<VideoProfile> profiles)
        {
            _profiles = profiles;
        }

        public VideoProfile FindClosest(Resolution resolution)
        {
            VideoProfile closest = null;
            long minDifference = long.MaxValue;
            foreach (var profile in _profiles)
            {
                long difference = Math.Abs((long)profile.VideoResolution.GetSquare() - resolution.GetSquare());
                if (difference < minDifference)
                {
                    minDifference = difference;
                    closest = profile;
                }
            }
            return closest;
        }
    }
}
