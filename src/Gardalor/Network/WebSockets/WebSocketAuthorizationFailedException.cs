using System;
using System.Runtime.Serialization;

namespace Gardalor.Network.WebSockets
{
    /// <summary>
    /// Исключение возникает, когда не удалось авторизоваться по веб сокету.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class WebSocketAuthorizationFailedException : GardalorException
    {
        /// <summary>
        /// Создает новый экземпляр <c>WebSocketAuthorizationFailedException</c>.
        /// </summary>
        public WebSocketAuthorizationFailedException()
            : base()
        {
        }

        /// <summary>
        /// Создает новый экземпляр <c>WebSocketAuthorizationFailedException</c>.
        /// </summary>
        public WebSocketAuthorizationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Создает новый экземпляр <c>WebSocketAuthorizationFailedException</c>.
        /// </summary>
        public WebSocketAuthorizationFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Конструктор, необходимый для десериализации.
        /// </summary>
        protected WebSocketAuthorizationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
