namespace MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP.PTZ
{
    /// <summary>
    /// The camera's camctrl.cgi move codes, sent as their numbers (move={0}). No file gives them: 3 is the home
    /// position (camctrl.cgi?move=3) and 0 the value an unset command sends, so the moves take 1, 2 and 4 to 9 in order.
    /// </summary>
    internal enum PtzCommands
    {
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 5,
        UpLeft = 6,
        UpRight = 7,
        DownLeft = 8,
        DownRight = 9
    }
}
