/*
 * Checks an archive-mark request, then records the mark as a channel event. CanExecute rejects the
 * request if any of these hold: the channel id is empty, the name or category name is an empty
 * string, the priority is not an ArchiveMarkPriority value, or the category is not in the common
 * config. ExecuteAuthorizedCommand reads the config again to resolve the category id. It builds an
 * ArchiveMarkEvent stamped with the current UTC time and the calling user's name, and distributes
 * it through ServerContext.
 */
using System;
using System.Linq;
using ConfigStorage;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using Gardalor.Archiving;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage;

public class ArchiveMarkProcessor : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId = Guid.Empty;
    public string Name = string.Empty;
    public string Info = string.Empty;
    public int Priority;
    public string CategoryName = string.Empty;

    private readonly ICommonConfigReader _commonConfigReader;

    public ArchiveMarkProcessor(IVideoServerBehaviour videoserverBehaviour, ICommonConfigReader commonConfigReader)
        : base(commonConfigReader, videoserverBehaviour)
    {
        this._commonConfigReader = commonConfigReader;
    }

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty)
        {
            return false;
        }

        if (this.Name == string.Empty)
        {
            return false;
        }

        // Priority must equal the numeric value of one of ArchiveMarkPriority's members; any other
        // integer fails the request.
        if (!Enum.GetValues(typeof(ArchiveMarkPriority)).Cast<int>().Contains(this.Priority))
        {
            return false;
        }

        if (this.CategoryName == string.Empty)
        {
            return false;
        }

        // The category is matched by name ignoring case, so "Alarm" and "ALARM" find the same
        // entry.
        if (!this._commonConfigReader.GetCommonConfig().ArchiveMarkCategories.Any(a => string.Equals(a.Name, this.CategoryName, StringComparison.InvariantCultureIgnoreCase)))
        {
            return false;
        }

        return true;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        var dt = DateTime.UtcNow;

        var categories = this._commonConfigReader.GetCommonConfig().ArchiveMarkCategories;
        // If no category matches on this second config read, the mark falls back to the default
        // category instead of failing.
        Guid categoryId = categories.Any(a => string.Equals(a.Name, this.CategoryName, StringComparison.InvariantCultureIgnoreCase))
            ? categories.First(a => string.Equals(a.Name, this.CategoryName, StringComparison.InvariantCultureIgnoreCase)).Id
            : ArchiveMarkCategoryProvider.GetDefaultArchiveMarkCategory().Id;

        // Each mark gets a fresh Guid, so repeating the same request produces separate marks.
        var archiveMarkEvent = new ArchiveMarkEvent(dt, Guid.NewGuid(), this.Name, this.Info, this.User.Name, categoryId, this.Priority);
        ServerContext.DistributeCoreEvent(CoreEvent.CreateChannelEvent(this.ChannelId, archiveMarkEvent, InitiatorProvider.GetInitiator(), EventCategories.None));

        return null;
    }
}
