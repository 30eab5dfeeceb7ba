using System;

namespace Gardalor.ClientServer
{
    /// <summary>A server's answer that its licence does not allow the request (the server is unlicensed).</summary>
    public class ServerLicenseException : Exception
    {
    }

    /// <summary>A server's answer that its archive's files are damaged.</summary>
    public class ServerArchiveFilesCorrupted : Exception
    {
    }
}
