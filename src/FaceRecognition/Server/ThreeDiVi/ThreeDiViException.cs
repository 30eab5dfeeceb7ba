using System;
using System.Runtime.Serialization;

namespace FaceRecognition.Server.ThreeDiVi
{
    /// <summary>
    /// Класс исключения для 3DiVi.
    /// </summary>
    [Serializable]
    public class ThreeDiViException : ApplicationException
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public ThreeDiViException() { }

        /// <summary>
        /// Конструктор генерации исключения с заданным сообщением.
        /// </summary>
        /// <param name="message">Сообщение генерируемого исключения.</param>
        public ThreeDiViException(string message) : base(message) { }

        /// <summary>
        /// Конструктор генерации исключения с заданным сообщением и внутренним исключением.
        /// </summary>
        /// <param name="message">Сообщение генерируемого исключения.</param>
        /// <param name="inner">Внутреннее исключение.</param>
        public ThreeDiViException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Конструктор для сериализации исключения.
        /// </summary>
        /// <param name="info"> Если null, вызывается исключение ArgumentNullException.</param>
        /// <param name="context">Значения поля StreamingContext. </param>
        protected ThreeDiViException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
