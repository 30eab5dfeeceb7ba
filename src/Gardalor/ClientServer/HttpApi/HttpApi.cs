/// <summary>
/// MIME type strings for JSON and XML payloads.
/// </summary>
internal static class MimeTypes
{
    public const string JsonMediaType = "application/json";
    public const string XmlMediaType = "application/xml";
}

namespace Gardalor.ClientServer.HttpApi
{
    /// <summary>
    /// The kinds of data an HTTP event value can hold, from primitives to blobs and enum
    /// collections.
    /// </summary>
    public enum HttpEventDataType
    {
        Primitive,

        DateTime,

        VarChar,

        Blob,

        String,

        Guid,

        EnumCollection,

        TimeStamp,

        Unknow
    }
}
