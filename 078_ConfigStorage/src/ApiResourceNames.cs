/// <summary>
/// Collects the string names of API resources, one constant per resource, all lowercase and mostly
/// single words. Being const, each value is compiled into every place that uses it, so changing one
/// needs those callers rebuilt.
/// </summary>
internal static class ApiResourceNames
{
    public const string ChannelsResource = "channels";
    public const string ScenariosResource = "scenarios";
    public const string PeopleCounterResource = "peoplecounter";
    public const string SecObjectsResource = "secobjects";
    public const string ServersResource = "servers";
    public const string GroupsResource = "groups";
    public const string UsersResource = "users";
    public const string ViewProfilesResource = "viewprofiles";
    public const string DeviceManufacturersResource = "devicemanufacturers";
    public const string MonitoringResource = "monitoring";
    public const string FacesCompleteResource = "facescomplete";
    public const string PlatesCompleteResource = "platescomplete";
    public const string QueueCounterResource = "queuecounter";
    public const string VisitorsResource = "visitors";
    /// <summary>
    /// Only entry with hyphens, so matching code must compare the exact text.
    /// </summary>
    public const string RemoveCamerasAndUsersResource = "remove-cameras-and-their-users";
}
