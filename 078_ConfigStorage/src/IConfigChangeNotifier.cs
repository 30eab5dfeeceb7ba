/// <summary>
/// Declares callbacks that report server additions and removals, read-write availability changes
/// and changed per-server configs.
/// </summary>
internal interface IConfigChangeNotifier
{
    void NotifyServerRemoved(System.Guid serverId);

	void NotifyServerAdded(System.Guid serverId);

    void SetReadWriteAvailabilityStatus(Gardalor.Common.AvailabilityStatus availabilityStatus);

    void NotifyAboutSingleServerConfigChanged(Gardalor.ConfigProviding.SingleServerConfig singleServerConfig);
}
