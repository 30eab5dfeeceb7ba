using System.Collections.Generic;

namespace ParsecPlugin
{
    /// <summary>The ONVIF access-control service's access points, as AccessPointsApi lists them.</summary>
    internal class AccessPointList
    {
        public List<AccessPointItem> AccessPoints { get; set; }
    }

    /// <summary>One access point: its token (Id) and name.</summary>
    internal class AccessPointItem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
