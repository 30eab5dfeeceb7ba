/*
 * Picks which camera profile a sub-stream should use and turns its number into an RTSP media path.
 * Profiles are narrowed first to one channel, then to the requested video format. A profile is
 * then chosen either by resolution rank or by exact profile name. When no format or name matches,
 * a profile number derived from the stream type is used instead.
 */
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Exceptions;

internal class VideoProfileUriBuilder
{
    private readonly SubStreamParameters _subParams;

    public VideoProfileUriBuilder(SubStreamParameters subParams)
    {
        _subParams = subParams;
    }

    public string GetProfileUri(List<VideoProfile> videoProfiles)
    {
        var filteredProfiles = FilterProfilesByChannel(videoProfiles, 0);
        var profileNum = DetermineProfileNumber(filteredProfiles);

        // For profile 3 this gives /profile3/media.smp. The channel variant below gives
        // /2/profile3/media.smp for channel 2.
        var path = $"/profile{profileNum}/media.smp";
        return path;
    }

    public string GetProfileUriForChannel(List<VideoProfile> videoProfiles, int channelNumber)
    {
        var filteredProfiles = FilterProfilesByChannel(videoProfiles, channelNumber);
        var profileNum = DetermineProfileNumber(filteredProfiles);

        var path = $"/{channelNumber}/profile{profileNum}/media.smp";
        return path;
    }

    static List<VideoProfile> FilterProfilesByChannel(IEnumerable<VideoProfile> videoProfiles, int channelNum)
    {
        var filteredProfiles = videoProfiles.Where(x => x.ChannelNumber == channelNum).ToList();
        // An empty input list, as returned after a failed profile request, also ends here. Both
        // that case and a missing channel end in a ConnectionException rather than a fallback
        // number.
        if (filteredProfiles.Any() == false) {
            throw new ConnectionException($"Hanwha WiseNet: Camera does not contain channel {channelNum}");
        }

        return filteredProfiles;
    }

    private int DetermineProfileNumber(List<VideoProfile> videoProfiles)
    {
        if (videoProfiles.Count == 0) {
            Logger.LogError("Hanwha WiseNet: Failed to get the list of video profiles", "{C649D676-7B9A-4981-9E82-4B87B3424CBC}");
            return GetFallbackProfileNumber();
        }

        var supportedFormatProfiles = videoProfiles.Where(IsProfileWithStreamFormat).ToList();
        if (supportedFormatProfiles.Count == 0) {
            Logger.LogError($"Hanwha WiseNet: Camera does not contain profile with video format {_subParams.StreamFormat}", "{4AB1B44D-B39B-44DB-B770-E03504B67B3A}");
            return GetFallbackProfileNumber();
        }

        return SelectProfileFromSupported(supportedFormatProfiles);
    }

    private int SelectProfileFromSupported(List<VideoProfile> supportedProfiles)
    {
        VideoProfile targetProfile;

        if (_subParams.IsUsingCamProfileSetting) {
            // Profiles are sorted by height, then width, largest first. The main stream takes the
            // first and every other stream type takes the last. For example, from 1920x1080,
            // 1280x720 and 640x480, Main gets 1920x1080 and any other stream type gets 640x480.
            // Equal resolutions keep their listed order.
            var sortedProfiles = supportedProfiles.OrderByDescending(p => p.Resolution.Height).ThenByDescending(p => p.Resolution.Width).ToList();
            targetProfile = _subParams.StreamType == StreamTypes.Main ? sortedProfiles[0] : sortedProfiles[sortedProfiles.Count - 1];
        }
        else {
            // The first profile whose name exactly equals the requested profile name is used.
            targetProfile = supportedProfiles.FirstOrDefault(IsProfileWithProfileName);
            if (targetProfile == null) {
                return GetFallbackProfileNumber();
            }
        }

        return targetProfile.Number;
    }

    /// <summary>
    /// The fallback number is base 1 adjusted for the stream type by ApplyStreamOffset.
    /// </summary>
    int GetFallbackProfileNumber() => StreamTypeExtensions.ApplyStreamOffset(_subParams.StreamType, 1);

    bool IsProfileWithStreamFormat(VideoProfile profile) => profile.VideoStreamFormat.Equals(_subParams.StreamFormat);

    private bool IsProfileWithProfileName(VideoProfile profile) => profile.Name.Equals(_subParams.Profile);
}
