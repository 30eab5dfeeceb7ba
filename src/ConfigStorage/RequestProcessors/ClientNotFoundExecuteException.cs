/*
 * Derives a client-not-found exception from ExecuteException without new state; its three
 * constructors pass straight to the base, the protected one supporting runtime serialization
 * alongside the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

// ReSharper disable once CheckNamespace
namespace ConfigStorage.RequestProcessors
{
	/// <summary>
	/// Исключение - клиент не найден
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ClientNotFoundExecuteException : ExecuteException
	{
		public ClientNotFoundExecuteException(string message) : base(message)
		{
		}

		public ClientNotFoundExecuteException(string message, Exception inner) : base(message, inner)
		{
		}

		protected ClientNotFoundExecuteException(SerializationInfo info, StreamingContext context) : base(
			info,
			context)
		{
		}
	}
}
