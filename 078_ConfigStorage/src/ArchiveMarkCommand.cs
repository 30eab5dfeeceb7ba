/*
 * Validates and carries out a user request that places a mark in a channel's archive. CanExecute2
 * requires a channel id, a name, a defined priority and a category found in the common config.
 * Execute2 then resolves the category id and builds an ArchiveMarkEvent stamped with the current
 * UTC time, a fresh id and the requesting user's name. It sends that event out as a core event for
 * the channel.
 */
using Gardalor;
using Gardalor.ServerFunctionality;
using System;
using Gardalor.Config;
using Gardalor.ClientServer;
using Newtonsoft.Json;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.Serialization;

public class ArchiveMarkCommand : UserRequestProcessor
{
	private readonly ICommonConfigReader _commonConfigReader;

	public Guid ChannelId = Guid.Empty;

	public string Name = string.Empty;

	public string Info = string.Empty;

	public int Priority;

	public string CategoryName = string.Empty;

	public ArchiveMarkCommand(VideoserverBehaviour videoserverBehaviour, ICommonConfigReader commonConfigReader)
		: base(commonConfigReader, videoserverBehaviour)
	{
		_commonConfigReader = commonConfigReader;
	}

	public override bool CanExecute2()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}
		if (Name == string.Empty)
		{
			return false;
		}
		// Priority must equal the integer value of some ArchiveMarkPriority member; a value that
		// matches none of them rejects the request.
		if (!(from int p in Enum.GetValues(typeof(ArchiveMarkPriority)).Cast<int>()
			where p == Priority
			select p).Any())
		{
			return false;
		}
		if (CategoryName == string.Empty)
		{
			return false;
		}
		// Category names are compared ignoring case, so "Alarm" finds a configured "alarm".
		if (!_commonConfigReader.GetCommonConfig().ArchiveMarkCategories.Any((ArchiveMarkCategory c) => string.Equals(c.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase)))
		{
			return false;
		}
		return true;
	}

	protected override object Execute2(ChannelContext context)
	{
		DateTime utcNow = DateTime.UtcNow;
		SerializableList<ArchiveMarkCategory> archiveMarkCategories = _commonConfigReader.GetCommonConfig().ArchiveMarkCategories;
		// The config is read again here. The first case-insensitive name match supplies the id,
		// and if no category matches any more, the default category's id is used.
		Guid id = (archiveMarkCategories.Any((ArchiveMarkCategory c) => string.Equals(c.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase)) ? archiveMarkCategories.First((ArchiveMarkCategory c) => string.Equals(c.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase)).Id : DefaultArchiveMarkCategoryProvider.GetDefaultCategory().Id);
		ArchiveMarkEvent rawEvent = new ArchiveMarkEvent(utcNow, Guid.NewGuid(), Name, Info, User.Name, id, Priority);
		EventCategories category = default(EventCategories);
		CameraStatisticsContextFactory.DistributeCoreEvent(CoreEvent.CreateChannelEvent(ChannelId, rawEvent, InitiatorProvider.GetInitiator(), category));
		return null;
	}
}
