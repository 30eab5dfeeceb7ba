/*
 * Defines the plugin's own ApplicationException subtype with the usual constructor set, so it can
 * carry a message, an inner exception, or be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace FaceRecognition
{
    [Serializable, GardalorSerializable()]
    public class FaceException : ApplicationException
    {
        public FaceException()
        {
        }

        public FaceException(string message) : base(message)
        {
        }

        public FaceException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed so serialization can rebuild the exception from SerializationInfo.
        /// </summary>
        protected FaceException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
