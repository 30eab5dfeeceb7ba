/// <summary>
/// MIME type strings for JSON and XML content, kept as constants.
/// </summary>
internal static class MediaTypes
{
    public const string JsonMediaType = "application/json";
    public const string XmlMediaType = "application/xml";
}
