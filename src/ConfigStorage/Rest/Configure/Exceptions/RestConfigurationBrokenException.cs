/*
 * An exception carrying only a message; the protected SerializationInfo constructor lets .NET
 * runtime serialization rebuild it, as [Serializable] exceptions require.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace ConfigStorage.Rest.Configure.Exceptions
{
    [Serializable]
    [GardalorSerializable]
    class RestConfigurationBrokenException : Exception
    {
        public RestConfigurationBrokenException(string message) : base(message)
        {
            
        }

        protected RestConfigurationBrokenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
