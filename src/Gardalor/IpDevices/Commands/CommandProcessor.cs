using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Commands
{
	/// <summary>
	/// Where a client's live channel sends its commands: the device commands service of the channel's own device
	/// (camera commands) and, in the derived processors, the servers the command's channels are on.
	/// The command side of a live channel as the channel holds it (014's ServerCommandProcessor, whose device commands
	/// service it takes).
	/// </summary>
	public abstract class CommandProcessor : ServerCommandProcessor
	{
		/// <summary>Runs the command; at once on the caller's thread when executeAsync is false.</summary>
		public abstract void ExecCommand(ChannelCommand command, bool executeAsync = true);
	}
}
