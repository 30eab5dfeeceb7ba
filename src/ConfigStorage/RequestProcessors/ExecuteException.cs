using System;
using System.Runtime.Serialization;
using Gardalor;

// ReSharper disable once CheckNamespace
namespace ConfigStorage.RequestProcessors
{
	/// <summary>
	/// Базовый класс для исключений сервера конфигурации, пробрасываемых наружу
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ExecuteException : ApplicationException
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ExecuteException(string message) : base(message)
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public ExecuteException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		protected ExecuteException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
