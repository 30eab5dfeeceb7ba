/*
 * Lists the selectable dewarp views; Original is 0, so it is the value of an uninitialised
 * FishEyeVisMode.
 */
namespace FishEye
{
    public enum FishEyeVisMode
    {
        Original = 0,
        DoublePanorama = 1,
        VirtualPtz = 2,
        QuadView = 3,
        WallPtz = 4,
        CircularPanorama = 5,
        WallPanorama = 6
    }
}
