/*
 * Derives per-device-type stream information from the registry: which video formats carry a given
 * stream type, which device parameters apply per stream type and format, and whether a stream type
 * is supported at all. Each public method first confirms through DevTypeLookup that the type is
 * registered, and returns an empty or false result if it is not. The format queries then read that
 * type's entry in RtfrReferences, whose keys are formats.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System.Collections.Generic;
using System.Linq;


internal class VideoStreamCatalog
{
    readonly IDeviceRegistry _registry;
    readonly DevTypeLookup _devTypeLookup;

    // stream capabilities

    public VideoStreamCatalog(IDeviceRegistry registry, DevTypeLookup devTypeLookup)
    {
        _registry = registry;
        _devTypeLookup = devTypeLookup;
    }

    public List<VideoStreamFormats> GetVideoStreamFormats(System.Guid devTypeId, StreamTypes streamType)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return new List<VideoStreamFormats>();
        }


        var result = new List<VideoStreamFormats>();

        // The stream type is converted so it can be masked against each format's
        // SupportedStreamTypes, and a format is kept when any bit overlaps.
        var serializedStreamType = streamType.ToVideoChannelStreamType();

        foreach (var r in GetRtfrReferences(devTypeId))
        {
            if ((r.Value.Capabilities.SupportedStreamTypes & serializedStreamType) != 0)
            {
                result.Add(r.Key);
            }
        }

        return result;
    }

    public Dictionary<StreamTypes, Dictionary<VideoStreamFormats, DeviceParameters>> GetDeviceParametersMap(System.Guid devTypeId)
    {
        var result = new Dictionary<StreamTypes, Dictionary<VideoStreamFormats, DeviceParameters>>();
        var rtfrs = GetStreamRegInfos(devTypeId);
        if (rtfrs == null)
        {
            return new Dictionary<StreamTypes, Dictionary<VideoStreamFormats, DeviceParameters>>();
        }

        foreach (var regInfo in rtfrs)
        {
            // Each array position is a stream type's numeric value; for example, a nonzero entry 1
            // maps (StreamTypes)1 to this format with that value. Zero entries are skipped, so
            // they create no inner dictionary.
            var tempDevParams = regInfo.Capabilities.SupportedDeviceParameters;
            if (tempDevParams != null)
            {
                for (int i = 0; i < tempDevParams.Length; i++)
                {
                    var DevParams = tempDevParams[i];
                    if ((DevParams) != 0)
                    {
                        var streamTypes = (StreamTypes)i;
                        if (!result.ContainsKey(streamTypes))
                        {
                            result[streamTypes] = new Dictionary<VideoStreamFormats, DeviceParameters>();
                        }
                        // Dictionary.Add throws if this stream type already holds the same
                        // StreamFormat.
                        result[streamTypes].Add(regInfo.StreamFormat, DevParams);
                    }
                }
            }
        }

        return result;
    }

    public bool SupportsStreamType(System.Guid devTypeId, StreamTypes streamType)
    {
        var p = _devTypeLookup.GetDevTypeInfo(devTypeId);
        if (p == null)
        {
            return false;
        }
        var s = p.Capabilities;
        switch (streamType)
        {
            case StreamTypes.Main:
                // Every registered type counts as having a main stream; sub, metadata and event
                // streams depend on capability flags, and metadata and event share one flag.
                return true;
            case StreamTypes.Sub:
                return s.HasFlag(DevType_Capabilities.CapabilitySupportsSubStream);
            case StreamTypes.Metadata:
            case StreamTypes.Event:
                return s.HasFlag(DevType_Capabilities.CapabilitySupportsMetadataStream);
            default:
                // Any other value, including numeric casts with no named member, is reported as
                // unsupported.
                return false;
        }
    }

    private Dictionary<VideoStreamFormats, MediaStream_RegInfo> GetRtfrReferences(System.Guid devTypeId)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return new Dictionary<VideoStreamFormats, MediaStream_RegInfo>();
        }
        return _registry.RtfrReferences[devTypeId];
    }

    private List<MediaStream_RegInfo> GetStreamRegInfos(System.Guid devTypeId)
    {
        if (_devTypeLookup.GetDevTypeInfo(devTypeId) == null)
        {
            return new List<MediaStream_RegInfo>();
        }
        // ToList copies the values into a new list, so callers iterate that list rather than the
        // registry's collection.
        return _registry.RtfrReferences[devTypeId].Values.ToList();
    }
}
