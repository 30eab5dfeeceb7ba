/// <summary>
/// The port of the Caldabex 6xxx detection connection that the plug-ins listing it give (MbkLightPlugin, MacroscopPlugin20):
/// the one CaldabexAlertPlugin declares, both its internal and its external number.
/// </summary>
public static class ExternalPortProvider
{
    public const int DefaultPortNumber = 34567;
    public const int DetectionPort = DefaultPortNumber;
}
