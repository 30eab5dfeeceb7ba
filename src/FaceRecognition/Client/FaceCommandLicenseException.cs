/*
 * An exception type with no members beyond the standard ApplicationException constructors. The
 * protected SerializationInfo constructor lets the [Serializable] and GardalorSerializable
 * attributes work when an instance is deserialized.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace FaceRecognition.Client
{
    [Serializable]
    [GardalorSerializable]
    internal class FaceCommandLicenseException : ApplicationException
    {
        public FaceCommandLicenseException()
        {
        }

        public FaceCommandLicenseException(string message) : base(message)
        {
        }

        public FaceCommandLicenseException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FaceCommandLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
