using System;

namespace Gardalor.Config
{
	/// <summary>
	/// The common configuration was asked for before any was received.
	/// </summary>
	[Serializable]
	public class CommonConfigNotFoundException : GardalorException
	{
		public CommonConfigNotFoundException() : base("Общая конфигурация ещё не получена")
		{
		}
	}
}
