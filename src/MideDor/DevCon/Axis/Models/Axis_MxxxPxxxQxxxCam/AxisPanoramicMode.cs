/*
 * A panoramic mode that carries, beside the localizable name given to the base, a fixed name
 * stored once and read back through NameForPlugin.
 */
using System;

using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam
{
    [Serializable]
    internal class AxisPanoramicMode : PanoramicMode
    {
        private readonly string _nameForPlugin;

        public AxisPanoramicMode(string localizableName, string nameForPlugin) : base(localizableName) => _nameForPlugin = nameForPlugin;

        public string NameForPlugin => _nameForPlugin;
    }
}
