using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The channels a replication group's analysers stand for: the server sets them anew (the
/// channels changed or removed) each time it re-reads the channels.
/// </summary>
public class AnalyserHandle
{
	private readonly object _syncRoot = new object();
	private List<Guid> _members = new List<Guid>();

	public IReadOnlyCollection<Guid> Members
	{
		get
		{
			lock (_syncRoot)
				return _members.AsReadOnly();
		}
	}

	public void SetMembers(IEnumerable<Guid> members)
	{
		if (members == null)
			throw new ArgumentNullException("members");

		var newMembers = members.Distinct().ToList();
		lock (_syncRoot)
			_members = newMembers;
	}
}
