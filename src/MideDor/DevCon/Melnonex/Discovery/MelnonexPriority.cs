namespace MideDor.DevCon.Melnonex.Discovery
{
    /// <summary>
    /// 006 MelnonexPlugin.cs gives its HCVI-Series ONVIF verificator this priority. Its value is the 0 its
    /// name carries.
    /// </summary>
    public enum MelnonexPriority
    {
        HCVR_Series_0 = 0,
    }
}
