/*
 * Handles the "getarchiveranges" request by returning every recorded archive interval of one
 * camera as Unix-second time ranges. It loads all fragments from the earliest possible time up to
 * now, merges them into continuous groups, and turns each group's start and end timestamps into a
 * TimeRange in a CameraArchiveRanges response.
 */
using System;
using System.Linq;
using System.Net;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Util;

[RawRequestProcessorRegInfo(RequestName = "getarchiveranges", NeedAuth = false, RequestProcessorType = typeof(ArchiveRangesProcessor))]
class ArchiveRangesProcessor : DortevikRequestProcessorBase
{
    public ArchiveRangesProcessor(IServerSettingsCache serverSettingsCache,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsCache, licenseParametersReader)
    {
    }

    protected override void HandleRequest()
    {
        var fragmentCollection = GetAllFragmentCollection(ReadCameraId());
        SendResponse(fragmentCollection, HttpStatusCode.OK);
    }

    private static CameraArchiveRanges GetAllFragmentCollection(Guid cameraId)
    {
        // DateTime.MinValue through the current UTC time covers the whole archive; ToList loads
        // every fragment into memory before filtering.
        var fragments = ArchiveFragmentLoader.EnumerateArchiveFragments(cameraId, DateTime.MinValue, DateTime.UtcNow).ToList();
        // Adjacent fragments are merged here, so each group produces one range, not one per
        // fragment.
        var preparedFragments = ArchiveFragmentFilter.ToContinuousGroupsWithWhiteList(fragments);
        var fragmentCollection = new CameraArchiveRanges() { ChannelId = cameraId };

        foreach (var fragment in preparedFragments)
        {
            // Seconds are truncated, so a group spanning 10.2s to 15.9s yields From 10, To 15.
            var fromUnixTime = fragment.begLink.timestmp.ToUnixTimeSeconds();
            var toUnixTime = fragment.endLink.timestmp.ToUnixTimeSeconds();

            var cringeFormatFragment = new TimeRange { From = fromUnixTime, To = toUnixTime };

            fragmentCollection.Ranges.Add(cringeFormatFragment);
        }

        return fragmentCollection;
    }
}
