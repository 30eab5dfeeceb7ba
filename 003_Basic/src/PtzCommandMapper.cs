/*
 * Turns signed pan and tilt speeds into PTZ commands, looking only at the sign of each speed. One
 * method builds a combined direction value, the other picks a single action.
 */
using Basic.Device.Ptz.Enums;

public static class PtzCommandMapper
{
    public const int MinSpeed = 0;
    public const int MaxSpeed = 100;

    /// <summary>
    /// Right or Left is chosen from the pan sign and Up or Down is OR-ed onto it from the tilt
    /// sign; for example pan 30 and tilt -5 give Right|Down.
    /// </summary>
    public static PtzMoveDirection PtzMoveDirectionByMicrons(int panSpeed, int tiltSpeed)
    {
        // Starting from 0 means that when both speeds are zero no direction bit is set.
        PtzMoveDirection ptzMoveDirection = 0;

        if (panSpeed > 0)
        {
            ptzMoveDirection = PtzMoveDirection.Right;
        }
        else if (panSpeed < 0)
        {
            ptzMoveDirection = PtzMoveDirection.Left;
        }

        if (tiltSpeed > 0)
        {
            // The OR works because the direction values are combined as bit flags; with pan 0 only
            // the tilt bit ends up set.
            ptzMoveDirection |= PtzMoveDirection.Up;
        }
        else if (tiltSpeed < 0)
        {
            ptzMoveDirection |= PtzMoveDirection.Down;
        }

        return ptzMoveDirection;
    }

    /// <summary>
    /// Each sign combination of pan and tilt maps to exactly one action, and both zero means stop.
    /// </summary>
    public static PtzAction CalcPtzActionMath(int panSpeed, int tiltSpeed)
    {
        PtzAction ptzAction;

        if (panSpeed == 0 && tiltSpeed == 0)
        {
            ptzAction = PtzAction.StopMove;
        }
        else if (panSpeed > 0 && tiltSpeed > 0)
        {
            ptzAction = PtzAction.MoveRightUp;
        }
        else if (panSpeed > 0 && tiltSpeed < 0)
        {
            ptzAction = PtzAction.MoveRightDown;
        }
        else if (panSpeed < 0 && tiltSpeed > 0)
        {
            ptzAction = PtzAction.MoveLeftUp;
        }
        else if (panSpeed < 0 && tiltSpeed < 0)
        {
            ptzAction = PtzAction.MoveLeftDown;
        }
        else if (panSpeed > 0 && tiltSpeed == 0)
        {
            ptzAction = PtzAction.MoveRight;
        }
        else if (panSpeed < 0 && tiltSpeed == 0)
        {
            ptzAction = PtzAction.MoveLeft;
        }
        else if (panSpeed == 0 && tiltSpeed > 0)
        {
            ptzAction = PtzAction.MoveUp;
        }
        else
        {
            // Only reached when pan is 0 and tilt is negative, since every other combination is
            // handled above.
            ptzAction = PtzAction.MoveDown;
        }

        return ptzAction;
    }
}
