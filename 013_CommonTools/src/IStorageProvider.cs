/*
 * Lists repository entries and opens a trajectory store by name within a given session.
 */
using Gardalor;
using Gardalor.Analysis;
using System.Collections.Generic;

public interface IStorageProvider
{
	IEnumerable<RepositoryEntry> GetEntries();

	ITrajectoryStore OpenStore(string name, ISession session);
}
