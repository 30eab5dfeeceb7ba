/// <summary>
/// Holds the fixed lowercase path segment strings, one per resource kind such as channels,
/// scenarios, servers, users and monitoring, so code that builds request paths shares one spelling.
/// Because the fields are const, each value is inlined wherever it is used.
/// </summary>
internal static class ApiSegments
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
