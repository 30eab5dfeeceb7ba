namespace MideDor.DevCon.Melnonex.Discovery
{
    /// <summary>
    /// Written (006 MelnonexPlugin.cs gives its HCVI-Series ONVIF verificator this priority, declared
    /// nowhere): its value is the 0 its name carries.
    /// </summary>
    public enum MelnonexPriority
    {
        HCVR_Series_0 = 0,
    }
}
