/*
 * Application-specific exception with the usual message and inner-exception constructors; the
 * protected one lets runtime formatters rebuild it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace PlateRecognition
{
    [Serializable]
    [GardalorSerializable]
    public class CarException : ApplicationException
    {
        public CarException()
        {}

        public CarException(string message)
            : base(message)
        {}

        public CarException(string message, Exception inner)
            : base(message, inner)
        {}

        protected CarException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
