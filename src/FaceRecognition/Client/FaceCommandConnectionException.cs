/*
 * A distinct exception type with only the four standard ApplicationException constructors, so only
 * the type itself sets it apart; it is marked both [Serializable] and GardalorSerializable.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace FaceRecognition.Client
{
    [Serializable]
    [GardalorSerializable]
    internal class FaceCommandConnectionException : ApplicationException
    {
        public FaceCommandConnectionException()
        {
        }

        public FaceCommandConnectionException(string message) : base(message)
        {
        }

        public FaceCommandConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FaceCommandConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
