using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets
{
    /// <summary>
    /// Исключение возникает, когда истекло время ожидания ответа на запрос.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class WebSocketRequestTimedOutException : GardalorException
    {
        /// <summary>
        /// Создает новый экземпляр с указанным идентификатором запроса и типом команды.
        /// </summary>
        public WebSocketRequestTimedOutException(Guid requestId, CommandType commandType)
            : this(requestId, commandType, string.Empty, null)
        {
        }

        /// <summary>
        /// Создает новый экземпляр с указанным идентификатором запроса, типом команды и сообщением об этом исключении.
        /// </summary>
        public WebSocketRequestTimedOutException(Guid requestId, CommandType commandType, string message)
            : this(requestId, commandType, message, null)
        {
        }

        /// <summary>
        /// Создает новый экземпляр с указанным идентификатором запроса, типом команды, сообщением об этом исключении и ссылкой на внутреннее исключение.
        /// </summary>
        public WebSocketRequestTimedOutException(Guid requestId, CommandType commandType, string message, Exception inner)
            : base(message, inner)
        {
            // All public constructors funnel here. The two-argument form passes string.Empty
            // rather than null as the message, so the base class receives an empty message.
            this.RequestId = requestId;
            // CommandType is get-only, so only this assignment sets it, while RequestId stays
            // settable after construction and may later differ from the constructor argument.
            this.CommandType = commandType;
        }

        /// <summary>
        /// Возвращает идентификатор запроса.
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// Возвращает тип команды.
        /// </summary>
        public CommandType CommandType { get; }
    }
}
