using System;

namespace Gardalor
{
	/// <summary>
	/// A channel of the configuration as other parts see it: its id and name.
	/// </summary>
	public interface IChannelDescription
	{
		Guid Id { get; }

		string Name { get; }
	}
}
