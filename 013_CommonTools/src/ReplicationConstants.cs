/// <summary>
/// Holds the replication lookback window: 300,000 milliseconds, which is five minutes.
/// </summary>
public class ReplicationConstants
{
	public const int LookbackWindow = 300_000;
}
