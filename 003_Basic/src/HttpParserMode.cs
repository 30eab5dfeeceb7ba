/// <summary>
/// How an HTTP stream parser finds where each part's body ends.
/// </summary>
public enum HttpParserMode
{
    /// <summary>Decided from the response: by Content-Length when given, else by the boundary.</summary>
    Auto,
    /// <summary>By the Content-Length header of each part.</summary>
    ContentLength,
    /// <summary>By the multipart boundary.</summary>
    Boundary,
}
