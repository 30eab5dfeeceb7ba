/// <summary>
/// Contract for raising or lowering a count of consumers by a given amount.
/// </summary>
public interface IConsumerCounter
{
	void AddConsumers(int cnt);

	void DelConsumers(int cnt);
}
