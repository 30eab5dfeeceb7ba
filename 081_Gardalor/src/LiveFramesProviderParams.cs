/*
 * Holds the channel, sound flag and stream type for one live view, all set once by the
 * constructor. RealTimeChannelFramesProvider reads them to choose which video and sound streams to
 * attach.
 */
using System;
using Gardalor;
using Gardalor.Config;

public class LiveFramesProviderParams : IFramesProviderParams
{
	private System.Guid _channelId;

	private bool _isSoundOn;

	private StreamTypes _streamType;

	public System.Guid GetChannelId()
	{
		return this._channelId;
	}

	private void SetChannelId(System.Guid channelId)
	{
		this._channelId = channelId;
	}

	public bool IsSoundOn
	{
		get
		{
			return this._isSoundOn;
		}
		private set
		{
			this._isSoundOn = value;
		}
	}

	public StreamTypes StreamType
	{
		get
		{
			return this._streamType;
		}
		private set
		{
			this._streamType = value;
		}
	}

    public LiveFramesProviderParams(Guid channelId, bool isSoundOn, StreamTypes streamType)
	{
		this.SetChannelId(channelId);
		this.IsSoundOn = isSoundOn;
		this.StreamType = streamType;
	}
}
