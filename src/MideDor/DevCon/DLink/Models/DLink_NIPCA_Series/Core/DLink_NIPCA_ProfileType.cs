// The kind of profile a D-Link NIPCA camera lists in /config/stream_info.cgi, as CameraConfigClient.2.cs reads
// (videoprofile/audioprofile entries) and StreamProfile.cs carries it.
namespace MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core
{
    public enum DLink_NIPCA_ProfileType
    {
        Video,
        Audio
    }
}
