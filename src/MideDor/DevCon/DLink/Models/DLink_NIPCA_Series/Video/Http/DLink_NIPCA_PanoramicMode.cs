/*
 * Names a panoramic view and holds the displaymode value that SetPanoramicMode sends to
 * fisheye.cgi; an empty Url makes that call throw.
 */
using System;

using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Video.Http
{
    [Serializable]
    public class DLink_NIPCA_PanoramicMode : PanoramicMode
    {
        public string Url { get; private set; }

        public DLink_NIPCA_PanoramicMode(string localizableName, string url)
            : base(localizableName)
        {
            this.Url = url;
        }
    }
}
