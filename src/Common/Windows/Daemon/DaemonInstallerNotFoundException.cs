/*
 * Exception type with the usual parameterless, message and inner-exception constructors. The
 * protected constructor taking SerializationInfo and StreamingContext lets the Serializable type
 * be rebuilt during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Windows.Daemon
{
    [Serializable]
    [GardalorSerializable]
    internal class DaemonInstallerNotFoundException : Exception
    {
        
        public DaemonInstallerNotFoundException()
        {
        }

        public DaemonInstallerNotFoundException(string message) : base(message)
        {
        }

        public DaemonInstallerNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DaemonInstallerNotFoundException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
