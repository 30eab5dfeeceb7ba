namespace Basic.Protocols.Tcp.CrossPlatformSocketOptions
{
    /// <summary>
    /// Socket option names of the C library, passed to setsockopt as they are.
    /// </summary>
    public static class LibC
    {
        public enum CrossPlatformSocketOptionName
        {
        }
    }
}
