/*
 * Display modes picked in the menu; Original also collapses the joystick item.
 */
namespace FishEye
{
    public enum FishEyeVisMode
    {
        Original,
        DoublePanorama,
        VirtualPtz,
        QuadView
    }
}
