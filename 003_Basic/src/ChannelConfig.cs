/*
 * Bundles a channel's index with its connection parameters, substream parameters and optional
 * archive substream parameters, all read-only from outside; the protected constructor sets only
 * the index and leaves the parameter properties null for derived classes to fill.
 */
using System;
using Gardalor.RealTimeFrameProviding;

public class ChannelConfig
{
	public int Index
	{
		get
		{
			return this._index;
		}
		private set
		{
			this._index = value;
		}
	}

	public ConnectionParameters ConnectionParameters { get; private set; }

	public SubStreamParameters SubStreamParameters { get; private set; }

	public ArchiveSubStreamParameters ArchiveSubStreamParameters { get; private set; }

	public ChannelConfig(int index, ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters, ArchiveSubStreamParameters archiveSubStreamParameters = null)
	{
		this.Index = index;
		this.ConnectionParameters = connectionParameters;
		this.SubStreamParameters = subStreamParameters;
		this.ArchiveSubStreamParameters = archiveSubStreamParameters;
	}

	protected ChannelConfig(int index)
	{
		this.Index = index;
	}

	private int _index;
}
