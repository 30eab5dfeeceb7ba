/*
 * Validates and then publishes an archive mark that a user places on a channel. CanExecute rejects
 * any of these: an empty channel id, an empty name or category, a Priority that is not an
 * ArchiveMarkPriority value, or a category name that is not among the configured categories.
 * ExecuteCommand then resolves the category id and builds an ArchiveMarkEvent stamped with the
 * current UTC time and the user's name. It distributes that event as a channel core event and
 * returns null.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;

/// <summary>
/// Класс обработчика запроса, устанавливающий метку в архив
/// </summary>
public class ArchiveMarkCommand : RealTimeChannelProcessorBase
{
	public Guid ChannelId = Guid.Empty;
	public string Name = String.Empty;
	public string Info = String.Empty;
	public string CategoryName = String.Empty;
	public int Priority;

	public ArchiveMarkCommand(CommandContext context)
		: base(context)
	{
	}

	public override bool CanExecute()
	{
		if (ChannelId == Guid.Empty)
			return false;

		if (Name == String.Empty)
			return false;

		// Casting the enum values to int lets the raw Priority field be compared; for example,
		// Priority 7 passes only if some ArchiveMarkPriority member has the value 7.
		if (Enum.GetValues(typeof(ArchiveMarkPriority)).Cast<int>().All(p => p != Priority))
			return false;

		if (CategoryName == String.Empty)
			return false;

		// Category names are compared case-insensitively, so "Alarm" and "alarm" name the same
		// category.
		if (ConfigHolder.Config.ArchiveMarkCategories.All(x => !String.Equals(x.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase)))
			return false;

		return true;
	}

	public override object ExecuteCommand()
	{
		DateTime timeStamp = DateTime.UtcNow;
		SerializableList<ArchiveMarkCategory> archiveMarkCategories = ConfigHolder.Config.ArchiveMarkCategories;

		// The name is matched the same way as in CanExecute; the default category is used when the
		// current configuration has no matching name.
		Guid archiveMarkCategoryId = archiveMarkCategories.Any(
															x => String.Equals(x.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase))
															? archiveMarkCategories.First(x => String.Equals(x.Name, CategoryName, StringComparison.InvariantCultureIgnoreCase)).Id
															: ArchiveMarkCategoryDefaults.GetDefaultCategory().Id;

		var archiveMarkEvent = new ArchiveMarkEvent
									(
									timeStamp,
									Guid.NewGuid(),
									Name,
									Info,
									User.Name,
									archiveMarkCategoryId,
									Priority
									);

		ChannelRegistry.DistributeCoreEvent(CoreEvent.CreateChannelEvent(ChannelId, archiveMarkEvent, UserInitiators.GetInitiator(), EventCategories.Internal));

		return null;
	}
}
