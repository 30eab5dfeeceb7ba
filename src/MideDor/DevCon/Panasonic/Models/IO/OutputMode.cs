namespace MideDor.DevCon.Panasonic.Models.IO
{
    /// <summary>
    /// The mode an iPro camera's terminal is set to, as its /cgi-bin/getdata answer gives it (ATRMIN&lt;n&gt;,"&lt;mode&gt;"):
    /// the terminals the outputs controller drives through alarm_out and through pioctrl (the values are the camera's
    /// terminal choices in their order: off, alarm input, alarm output, AUX output).
    /// </summary>
    public enum OutputMode
    {
        AlarmOutput = 2,
        AuxOutput = 3,
    }
}
