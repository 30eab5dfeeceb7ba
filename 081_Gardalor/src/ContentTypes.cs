/// <summary>
/// Holds the JSON and XML media-type strings as shared constants.
/// </summary>
internal static class ContentTypes
{
    public const string JsonMediaType = "application/json";
    public const string XmlMediaType = "application/xml";
}
