/*
 * Another exception type with the same shape as its siblings: four pass-through constructors, one
 * of them for deserialization. It is marked for both .NET and Gardalor serialization, so catch
 * blocks can only tell it apart by its type.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace FaceRecognition.Client
{
    [Serializable]
    [GardalorSerializable]
    internal class FaceCommandProcessingException : ApplicationException
    {
        public FaceCommandProcessingException()
        {
        }

        public FaceCommandProcessingException(string message) : base(message)
        {
        }

        public FaceCommandProcessingException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FaceCommandProcessingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
