/*
 * Exception type for errors raised while the watchdog runs, with the usual set of constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer.Watchdog
{
	/// <summary>
	/// Класс ошибки, возникающей во время работы Watchdog
	/// </summary>
    [Serializable]
    [GardalorSerializable]
    public class WatchdogException : GardalorException
    {
		#region Конструкторы

        public WatchdogException()
        {
        }

        public WatchdogException(string message) : base(message)
        {
        }

        public WatchdogException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, as runtime serialization of a
        /// [Serializable] exception requires.
        /// </summary>
        protected WatchdogException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

    }
}
