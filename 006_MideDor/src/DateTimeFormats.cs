/// <summary>
/// Two DateTime format patterns: a separated form and a 14-digit compact form.
/// </summary>
internal static class DateTimeFormats
{
	public const string LongDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

	public const string CompactDateTimeFormat = "yyyyMMddHHmmss";
}
