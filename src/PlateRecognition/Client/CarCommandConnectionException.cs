using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PlateRecognition.Client
{
    /// <summary>
    /// Исключение, генерируемое при возникновении
    /// ошибки, связанной с подключением к базе
    /// данных или wcf-серверу
    /// </summary>
    [Serializable()]
    [GardalorSerializable]
    internal class CarCommandConnectionException : ApplicationException
    {
        /// <summary>
        /// Marks a failure to reach the database or the WCF server, so callers can react
        /// differently from a licence error.
        /// </summary>
        public CarCommandConnectionException() : base() { }
        public CarCommandConnectionException(string message) : base(message) { }
        /// <summary>
        /// Wraps the transport or database exception so its details survive the rethrow.
        /// </summary>
        public CarCommandConnectionException(string message, Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected CarCommandConnectionException(SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
