using System;

namespace Gardalor
{
	/// <summary>
	/// One value carried as an object, so that a value type (a status, an id) can travel as a request's answer.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class Box<T>
	{
		public Box(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
