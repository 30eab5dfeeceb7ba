using System;

namespace Gardalor.IpDevices.Commands
{
	/// <summary>
	/// Turns a channel's recording on for DurationMs milliseconds (ToggleRecordingCommandProcessor: the "recording"
	/// command's interval in minutes), on behalf of Initiator.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class EnableRecordingCommand : ChannelCommand
	{
		public EnableRecordingCommand(Guid channelId, RecordInitiatorTypes initiator, int durationMs) : base(channelId)
		{
			Initiator = initiator;
			DurationMs = durationMs;
		}

		public RecordInitiatorTypes Initiator { get; private set; }

		public int DurationMs { get; private set; }
	}

	/// <summary>Turns a channel's recording off, on behalf of Initiator.</summary>
	[Serializable]
	[GardalorSerializable]
	public class DisableRecordingCommand : ChannelCommand
	{
		public DisableRecordingCommand(Guid channelId, RecordInitiatorTypes initiator) : base(channelId)
		{
			Initiator = initiator;
		}

		public RecordInitiatorTypes Initiator { get; private set; }
	}

	/// <summary>
	/// Limits the rate a channel's archive records at to one frame an Interval (LimitArchiveRecordRateProcessor:
	/// "disablelimitarchiverecordrate"); IsEnabled as the sender gives it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class LimitArchiveRecordRateCommand : ChannelCommand
	{
		public LimitArchiveRecordRateCommand(Guid channelId, RecordInitiatorTypes initiator, int interval, bool isEnabled) : base(channelId)
		{
			Initiator = initiator;
			Interval = interval;
			IsEnabled = isEnabled;
		}

		public RecordInitiatorTypes Initiator { get; private set; }

		public int Interval { get; private set; }

		public bool IsEnabled { get; private set; }
	}
}
