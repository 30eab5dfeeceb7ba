using System;
using System.Collections.Generic;

namespace Gardalor.IpDevices.Commands
{
	/// <summary>
	/// A command a client sends to channels (ChannelIds; ChannelId is the first of them): the recording switch, the
	/// camera's PTZ, ... ClientId tells the sending client's commands apart.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class ChannelCommand
	{
		protected ChannelCommand(Guid channelId)
		{
			ChannelIds = new List<Guid>();
			if (channelId != Guid.Empty)
				ChannelIds.Add(channelId);
		}

		public Guid ChannelId
		{
			get { return ChannelIds.Count == 0 ? Guid.Empty : ChannelIds[0]; }
		}

		public List<Guid> ChannelIds { get; private set; }

		public int ClientId { get; set; }
	}

	/// <summary>
	/// Switches a channel's recording by hand; only users whose group may manage recording may send it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SwitchManualRecCommand : ChannelCommand
	{
		public SwitchManualRecCommand(Guid channelId) : base(channelId)
		{
		}
	}

	/// <summary>
	/// Moves a channel's camera (pan, tilt, zoom); only users whose group may use PTZ may send it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PtzCommand : ChannelCommand
	{
		public PtzCommand(Guid channelId) : base(channelId)
		{
		}
	}

	/// <summary>
	/// Sets one digital output (OutputIndex) of a channel's device to OutputValue; run on the channel itself.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SetDigitalOutputCommand : ChannelCommand
	{
		public SetDigitalOutputCommand(int outputIndex, int outputValue) : base(Guid.Empty)
		{
			OutputIndex = outputIndex;
			OutputValue = outputValue;
		}

		public int OutputIndex { get; private set; }

		public int OutputValue { get; private set; }
	}
}
