using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A configuration channel (SecChannel) seen as a channel description; it reads the channel as it is now.
	/// </summary>
	public class SecChannelDescription : IChannelDescription
	{
		private readonly SecChannel _channel;

		public SecChannelDescription(SecChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");
			_channel = channel;
		}

		public Guid Id
		{
			get { return _channel.Id; }
		}

		public string Name
		{
			get { return _channel.Name; }
		}
	}
}
