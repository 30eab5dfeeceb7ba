/// <summary>
/// Constant relative request paths, two under channel 0 media and one under System.
/// </summary>
public static class ApiEndpointPaths
{
	public const string VideoEncodePath = "/LAPI/V1.0/Channel/0/Media/VideoEncode";

	public const string TimePrivatePath = "/LAPI/V1.0/System/TimePrivate";

	public const string RecordStreamPath = "/LAPI/V1.0/Channel/0/Media/RecordStream";
}
