/*
 * IChannelBinder whose methods all do nothing; the async method returns an already completed task.
 */
using System.Threading.Tasks;

internal class EmptyChannelBinder : IChannelBinder
{
    public void BindChannelsToServersAutomatic()
    {
    }

    public Task BindChannelsToReservingServersAutomaticallyAsync()
    {
        return Task.CompletedTask;
    }

    public void CheckUnbindedChannels()
    {
    }
}
