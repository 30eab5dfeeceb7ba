using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PlateRecognition.Client
{
    /// <summary>
    /// Исключение, генерируемое при возникновении
    /// ошибки выполнения команд обработки автономеров
    /// (не связанной с лицензией и подключением)
    /// </summary>
    [Serializable()]
    [GardalorSerializable]
    internal class CarCommandProcessingException : ApplicationException
    {
        /// <summary>
        /// Thrown for command failures that are neither licence nor connection errors; callers can
        /// tell those apart by type.
        /// </summary>
        public CarCommandProcessingException() : base() { }
        public CarCommandProcessingException(string message) : base(message) { }
        /// <summary>
        /// Keeps the original exception as InnerException so the root cause reaches the log.
        /// </summary>
        public CarCommandProcessingException(string message, Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected CarCommandProcessingException(SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
