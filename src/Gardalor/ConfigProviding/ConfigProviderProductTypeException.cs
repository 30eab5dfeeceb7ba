using System;

namespace Gardalor.ConfigProviding
{
    /// <summary>A configuration refused because the server is of another product type than the client.</summary>
    public class ConfigProviderProductTypeException : ConfigProviderException
    {
        public ConfigProviderProductTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
