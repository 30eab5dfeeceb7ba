namespace Basic.Protocols.Http
{
    /// <summary>
    /// The HTTP method a device request is sent with.
    /// </summary>
    public enum HttpRequestType
    {
        Get,
        Post,
        Put
    }
}
