/*
 * Limits how often a channel writes to the archive. CanExecute needs a channel id and a
 * non-negative Interval, and ExecuteCommand passes both to a user-initiated
 * LimitArchiveRecordRateCommand run internally.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

public class ArchiveRecordRateCommand : RealTimeChannelProcessorBase
{
	public System.Guid ChannelId = System.Guid.Empty;
	/// <summary>
	/// -1 means the interval is unset; CanExecute rejects every negative value but accepts zero.
	/// </summary>
	public int Interval = -1;

	public ArchiveRecordRateCommand(CommandContext context) : base(context)
	{
	}


	public override bool CanExecute()
	{
		if (ChannelId == System.Guid.Empty)
			return false;

		if (Interval < 0)
			return false;
			
		return true;
	}
	

	 public override object ExecuteCommand()
	{

		LimitArchiveRecordRateCommand limitArchiveRecordRateCommand = new LimitArchiveRecordRateCommand(ChannelId, RecordInitiatorTypes.User, Interval, false);
		ExecuteInternal(limitArchiveRecordRateCommand);

	  return null;
	}
}
