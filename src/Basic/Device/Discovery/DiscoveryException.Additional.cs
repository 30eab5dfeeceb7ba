/*
 * Application exception for discovery errors. It has message and inner-exception constructors plus
 * the protected serialization constructor used to rebuild the exception from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Discovery
{
    [Serializable]
    public class DiscoveryException : ApplicationException
    {
        public DiscoveryException(string message)
            : base(message)
        {
            
        }

        public DiscoveryException(string message, Exception inner)
            : base(message, inner)
        {
            
        }

        protected DiscoveryException(
            SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }
    }
}
