/*
 * Defines the JSON shape of one synchronization's status summary: its id, status, last update time
 * in UTC, and success and failure counts.
 */
namespace ExternalSystemDataSync.SyncStatus;

[global::System.Serializable]
[global::System.AlarusSerializable]
[global::Newtonsoft.Json.JsonObject]
public class SynchronizationStatusWithShortDescription
{
	/// <summary>
	/// The counters use backing fields so that they can be passed by ref to Interlocked.
	/// </summary>
	private int _successCount;

	private int _failedCount;
	
	[global::Newtonsoft.Json.JsonProperty("id", Order = -1)]
	public global::System.Guid Id { get; set; }

	[global::Newtonsoft.Json.JsonProperty("status", Order = -1)]
	public SynchronizationStatus Status { get; set; }
	
	[global::Newtonsoft.Json.JsonConverter(typeof(UtcDateTimeConverter))]
	[global::Newtonsoft.Json.JsonProperty("update_status_time", Order = -1)]
	public global::System.DateTime UpdateStatusTimeUtc { get; set; }

	[global::Newtonsoft.Json.JsonProperty("success", Order = -1)]
	public int SuccessCount
	{
		get => _successCount;
		set => _successCount = value;
	}

	[global::Newtonsoft.Json.JsonProperty("failed", Order = -1)]
	public int FailedCount
	{
		get => _failedCount;
		set => _failedCount = value;
	}

	public void IncrementSuccessCount()
	{
		// Interlocked keeps concurrent increments from losing counts; the plain setters above give
		// no such guarantee.
		global::System.Threading.Interlocked.Increment(ref _successCount);
	}

	public void IncrementFailedCount()
	{
		global::System.Threading.Interlocked.Increment(ref _failedCount);
	}
}
