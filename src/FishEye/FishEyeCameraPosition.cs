/*
 * Enumerates three camera mountings, Ceiling, Floor and Wall, each tagged with a Description
 * attribute holding a dotted key string.
 */
using System.ComponentModel;

namespace FishEye
{
    public enum FishEyeCameraPosition
    {
        [Description("Plugins.FishEye.CameraPositionCeiling")]
        Ceiling,
        [Description("Plugins.FishEye.CameraPositionFloor")]
        Floor,
        [Description("Plugins.FishEye.CameraPositionWall")]
        Wall
    }
}
