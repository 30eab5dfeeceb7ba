/*
 * PTZ move directions, plus a stop command and a value meaning no command.
 */
namespace MideDor.DevCon.Beward.Models.B_Series.Ptz
{
    internal enum BewardPtzMoveCommand
    {
        MoveToLeft,
        MoveToRight,
        MoveToUp,
        MoveToDown,
        StopMove,
        Nothing
    }
}
