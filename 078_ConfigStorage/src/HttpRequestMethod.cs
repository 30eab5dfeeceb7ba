/// <summary>
/// The HTTP verb of a REST (/configure) request, parsed case-insensitively from the request's method; the
/// upper-case names are the same values as the others.
/// </summary>
public enum HttpRequestMethod
{
    Get,
    Post,
    Put,
    Delete,
    GET = Get,
    POST = Post,
    PUT = Put,
    DELETE = Delete
}
