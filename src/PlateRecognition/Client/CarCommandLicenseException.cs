using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PlateRecognition.Client
{
    /// <summary>
    /// Исключение, генерируемое при возникновении
    /// ошибки, связанной с лицензией команд обработки автономеров
    /// </summary>
    [Serializable()]
    [GardalorSerializable]
    internal class CarCommandLicenseException : ApplicationException
    {
        /// <summary>
        /// Marks a licence failure as separate from connection and general processing errors.
        /// </summary>
        public CarCommandLicenseException() : base() { }
        public CarCommandLicenseException(string message) : base(message) { }
        /// <summary>
        /// The inner exception carries the underlying failure to whoever catches this one.
        /// </summary>
        public CarCommandLicenseException(string message, Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected CarCommandLicenseException(SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
