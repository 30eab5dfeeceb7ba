/// <summary>
/// Supplies default step and speed constants and turns the signs of pan and tilt into a combined
/// flag direction: the horizontal flag is chosen first and the vertical flag is OR-ed onto it.
/// </summary>
public static class PtzDirections
{
    public const int DefaultStep = 1;
    public const int DefaultSpeed = 100;

    public static Basic.Device.Ptz.PtzMoveDirection GetMoveDirection(int pan, int tilt)
    {
        Basic.Device.Ptz.PtzMoveDirection direction = default(Basic.Device.Ptz.PtzMoveDirection);
        if (pan > 0)
        {
            direction = Basic.Device.Ptz.PtzMoveDirection.Right;
        }
        else if (pan < 0)
        {
            direction = Basic.Device.Ptz.PtzMoveDirection.Left;
        }
        // Example: pan 5 and tilt -3 give Right | Down; pan 0 and tilt 0 return the default value.
        if (tilt > 0)
        {
            direction |= Basic.Device.Ptz.PtzMoveDirection.Up;
        }
        else if (tilt < 0)
        {
            direction |= Basic.Device.Ptz.PtzMoveDirection.Down;
        }
        return direction;
    }
}
