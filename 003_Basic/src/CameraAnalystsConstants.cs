using System;

/// <summary>
/// Ids of the camera analytics that are not among AnalystGuids: the temperature-receiving analytics, which the
/// description, the thermal camera plug-ins and the configuration check name. No file fixes its value: a new one.
/// </summary>
public static class CameraAnalystsConstants
{
    public static readonly Guid TemperatureReceivingAnalystGuid = new Guid("51652DF6-7DBC-4D68-A2AE-D82B15E33137");
}
