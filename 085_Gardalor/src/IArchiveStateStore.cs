/*
 * Declares per-id storage of a long state value and a state time, plus removal.
 */
using System;

internal interface IArchiveStateStore
{
	void RemoveState(Guid id);

	void SetState(Guid id, long state);

	void SetStateTime(Guid id, DateTime time);
}
