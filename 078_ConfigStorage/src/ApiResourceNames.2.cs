/// <summary>
/// Holds string constants, one per resource kind, each named with a Segment suffix. Every value is
/// a lowercase word with no separators. The exception is RemoveCamerasAndUsersSegment, whose
/// hyphenated value names a combined removal rather than a single resource collection.
/// </summary>
internal static class ApiResourceNames
{
    public const string ChannelsSegment = "channels";
    public const string ScenariosSegment = "scenarios";
    public const string PeopleCounterSegment = "peoplecounter";
    public const string SecObjectsSegment = "secobjects";
    public const string ServersSegment = "servers";
    public const string GroupsSegment = "groups";
    public const string UsersSegment = "users";
    public const string ViewProfilesSegment = "viewprofiles";
    public const string DeviceManufacturersSegment = "devicemanufacturers";
    public const string MonitoringSegment = "monitoring";
    public const string FacesCompleteSegment = "facescomplete";
    public const string PlatesCompleteSegment = "platescomplete";
    public const string QueueCounterSegment = "queuecounter";
    public const string VisitorsSegment = "visitors";
    public const string RemoveCamerasAndUsersSegment = "remove-cameras-and-their-users";
}
