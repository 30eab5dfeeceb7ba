/*
 * Contract for a queue: PushObject adds an object's index with its id, time and channel, and
 * TryGetIndexes returns the same values through ref parameters.
 */
using System.Collections.Generic;
public interface IObjectIndexQueue
{
	void PushObject(AbstractIndex abstractIndex, System.Guid objectGuid, System.DateTime timeStamp, System.Guid channelId);
	bool TryGetIndexes(ref List<int> quickIndexes, ref System.Guid objectGuid, ref System.DateTime timeStamp, ref System.Guid channelId);
}
