/*
 * Pairs an archive events reader with a channel identifier through two plain settable properties,
 * with no validation, and hides both backing fields from the debugger.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.Restorers;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using System;
using System.Diagnostics;

public class ArchiveChannelBinding
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private IArchiveEventsReader _archiveEventsReader;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Guid _channel;

	public IArchiveEventsReader ArchiveEventsReader
	{
		get
		{
			return this._archiveEventsReader;
		}
		set
		{
			this._archiveEventsReader = value;
		}
	}

	public Guid Channel
	{
		get
		{
			return this._channel;
		}
		set
		{
			this._channel = value;
		}
	}
}
