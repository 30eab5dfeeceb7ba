using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Commands
{
	/// <summary>
	/// Where a client's live channel sends its commands: the device commands service of the channel's own device
	/// (camera commands) and, in the derived processors, the servers the command's channels are on.
	/// </summary>
	public abstract class CommandProcessor
	{
		protected CommandProcessor()
		{
			IpDeviceCommandsService = new IpDeviceCommandsService();
		}

		public IpDeviceCommandsService IpDeviceCommandsService { get; }

		/// <summary>Runs the command; at once on the caller's thread when executeAsync is false.</summary>
		public abstract void ExecCommand(ChannelCommand command, bool executeAsync = true);
	}
}
