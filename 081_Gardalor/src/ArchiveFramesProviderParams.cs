/*
 * Holds the settings for one archive playback. Channel, earliest start time and user are fixed at
 * construction, and the other settings stay settable. The shown ArchiveFramesProvider reads them
 * only in its constructor, so a later change does not alter a running player.
 */
using System;
using Gardalor.Config;
using Gardalor.NewArchive;

public class ArchiveFramesProviderParams : IFramesProviderParams
{
	private readonly Guid _channelId;

	private DateTime? _earliestArchiveStartTime;

	/// <summary>
	/// Compared by ArchiveFramesProvider against 4 and 10 to decide on decoded frames and accurate
	/// seeking.
	/// </summary>
	private double _archiveSpeed;

	private bool _isForward;

	private bool _isSoundOn;

	private SearchTypes _searchType;

	public Guid GetChannelId()
	{
		return this._channelId;
	}

	public DateTime? EarliestArchiveStartTime
	{
		get
		{
			return this._earliestArchiveStartTime;
		}
		private set
		{
			this._earliestArchiveStartTime = value;
		}
	}

	public User CurrentUser { get; private set; }

	public double ArchiveSpeed
	{
		get
		{
			return this._archiveSpeed;
		}
		set
		{
			this._archiveSpeed = value;
		}
	}

	public bool IsForward
	{
		get
		{
			return this._isForward;
		}
		set
		{
			this._isForward = value;
		}
	}

	public bool IsSoundOn
	{
		get
		{
			return this._isSoundOn;
		}
		set
		{
			this._isSoundOn = value;
		}
	}

	public SearchTypes SearchType
	{
		get
		{
			return this._searchType;
		}
		set
		{
			this._searchType = value;
		}
	}

	/// <summary>
	/// Defaults give forward playback at speed 1 with sound off and SearchTypes.Src search.
	/// </summary>
	public ArchiveFramesProviderParams(Guid channelId, 
        DateTime? earliestAvailableArchiveStartTime,
        User currentUser,
        double archiveSpeed = 1, bool isForward = true, 
        bool isSoundOn = false, SearchTypes searchType = SearchTypes.Src)
	{
		this._channelId = channelId;
		this.EarliestArchiveStartTime = earliestAvailableArchiveStartTime;
		this.CurrentUser = currentUser;
		this.ArchiveSpeed = archiveSpeed;
		this.IsForward = isForward;
		this.IsSoundOn = isSoundOn;
        this.SearchType = searchType;
    }
}
